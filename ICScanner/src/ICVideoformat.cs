/*
 * Lists the camera's supported video formats of selected pixel types and switches the device
 * between them. Update reads the formats, keeps those whose names contain RGB, UYVY, BY8, Y800 or
 * YUY2, picks as default the first one with a usable frame rate, and then applies it. Changing the
 * value stops live video if it is running, applies the format, resets the frame rate property to
 * its own default and restarts live video, with pre- and post-update notifications around the
 * change.
 */
using System;
using System.Collections.Generic;
using TIS.Imaging;
using IScanner;
using System.Linq;

namespace ICScanner
{
    class ICVideoformat: ICPropertyBase, IListProperty
    {
        string _value;
        string _default;
        
        TIS.Imaging.ICImagingControl mIC;

        List<string> _videoformats = new List<string>();

        public override void Reset()
        {
            Value = Default;
        }

        public ICVideoformat(IScanner.IScanner scanner, TIS.Imaging.ICImagingControl ic, IScanner.PropertyID id)
                  : base(scanner, id, IScanner.PropertyType.ListProperty)
        {
            mIC = ic;
            Update();
        }

        public override bool Available
        {
            get { return true; }
        }

        public string Default
        {
            get { return _default; }
        }

        public override bool ReadOnly
        {
            get { return false; }
        }

        public override void Update()
        {
            if (!mIC.DeviceValid)
            {
                IsValid = false;
                throw new Exception();
            }

            var formats = mIC.VideoFormats.ToList();
            // Sorts by pixel count, largest first, so 1920x1080 (2073600 pixels) comes before
            // 640x480 (307200 pixels) within each pixel-type group.
            formats.Sort((a, b) => (a.Width * a.Height - b.Width * b.Height) * -1);

            // Add acceptable video formats to the list.
            _videoformats = (from name in new[] { "RGB", "UYVY", "BY8", "Y800", "YUY2" }
                             from fmt in formats.Where(f => f.Name.Contains(name))
                             where fmt != null
                             select fmt.Name).ToList();

            // Find the highest resolution with a valid frame rate
            _default = (from name in new[] { "RGB", "UYVY", "BY8", "Y800", "YUY2" }
                        from fmt in formats.Where(f => f.Name.Contains(name))
                        where fmt != null
                        where FrameRateIsValid(fmt)
                        select fmt).First().Name;
           
            // FrameRateIsValid switched the device to each format it tested, so the chosen default
            // is applied again here through the setter; if no format qualifies, First throws
            // before this line.
            Value = _default;
        }

        private bool FrameRateIsValid(VideoFormat fmt)
        {
            // Applies the format to the device as a side effect, because DeviceFrameRates reflects
            // the format currently set; a format qualifies only if its highest rate exceeds 1.
            mIC.VideoFormat = fmt.Name;
            return (mIC.DeviceFrameRates.Max() > 1.0f);            
        }

        public List<string> Values
        {
            get { return _videoformats; }
        }

        public string Value
        {
            get { return _value; }
            set
            {
                try
                {
                    if (!mIC.DeviceValid)
                        return;
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                    return;
                }
                // Names not in the list are rejected with an exception, while an invalid device
                // makes the write a silent no-op.
                if (_videoformats.Contains(value))
                {
                    RaisePropertyPreUpdate();
                    _value = value;
                    var wasLive = mIC.LiveVideoRunning;
                    if (wasLive) Scanner.StopLive();
                    mIC.VideoFormat = _value;
                    ICFramerate framerate = (ICFramerate)Scanner.FindProperty(PropertyID.Framerate);
                    if (framerate != null && framerate.IsValid)
                    {
                        framerate.Update();
                        framerate.Value = framerate.Default;
                    }
                    if (wasLive) Scanner.StartLive();
                    RaisePropertyUpdate();
                }
                else
                {
                    throw new Exception("Videoformat does not exist.");
                }
            }
        }
    }
}
