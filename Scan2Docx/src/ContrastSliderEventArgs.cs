using System;
using System.Windows.Forms;

namespace Scan2Docx
{
    #region Events
    //Arguments to send to an event on change
    public class ContrastSliderEventArgs : EventArgs
    {
        /// <summary>
        /// Passed to listeners whenever the contrast slider changes.
        /// </summary>
        private int contrast;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="value"></param>
        public ContrastSliderEventArgs(int value)
        {
            // Stored as given, with no range check.
            contrast = value;
        }

        /// <summary>
        /// Gets the contrast value
        /// </summary>
        public int Contrast
        {
            get { return contrast; }
        }
    }
    #endregion
}
