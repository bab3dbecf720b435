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
        /// Returns the brightness value passed in the constructor, despite the name.
        /// </summary>
        public int Contrast
        {
            get { return brightness; }
        }
    }

}
