using System;

namespace Scan2Docx
{
    public class BrightnessSliderEventArgs : System.EventArgs
    {
        int brightness = 0;

        public BrightnessSliderEventArgs(int value)
        {
            this.brightness = value;
        }

        /// <summary>
        /// Returns the brightness value passed in the constructor.
        /// </summary>
        public int Brightness
        {
            get { return brightness; }
        }
    }

}
