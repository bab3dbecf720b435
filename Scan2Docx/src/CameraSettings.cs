/*
 * Holds a camera's device name, video format string and frame rate, all set together through the
 * constructor.
 */
namespace Scan2Docx
{
    public class CameraSettings
    {
        public string Device;
        public string Videoformat;
        public float Framerate;
        public CameraSettings(string device, string format, float fps)
        {
            Device = device;
            Videoformat = format;
            Framerate = fps;
        }
    }
}
