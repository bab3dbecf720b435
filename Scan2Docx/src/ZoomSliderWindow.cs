using System;

namespace Scan2Docx
{
    /// <summary>
    /// Carries the zoom factor chosen with the zoom slider.
    /// </summary>
    public class ZoomControlEventArgs : EventArgs
    {
        /// <summary>
        /// Creates the arguments for a zoom factor.
        /// </summary>
        public ZoomControlEventArgs(float zoomFactor)
        {
            ZoomFactor = zoomFactor;
        }

        /// <summary>
        /// The zoom factor: 1 shows the image 1:1; a factor near 0 fits it into the view.
        /// </summary>
        public float ZoomFactor { get; private set; }
    }

    /// <summary>
    /// The zoom slider: 0 to 400 percent, where 0 fits the image into the view.
    /// </summary>
    public class ZoomSliderWindow : SliderWindow
    {
        /// <summary>
        /// Raised when the user moves the slider.
        /// </summary>
        public event EventHandler<ZoomControlEventArgs> ZoomChanged;

        /// <summary>
        /// Creates the slider.
        /// </summary>
        public ZoomSliderWindow()
            : base(0, 400)
        {
        }

        /// <summary>
        /// The zoom factor the slider shows.
        /// </summary>
        public float ZoomFactor
        {
            get { return SliderValue > 0 ? SliderValue / 100f : 1e-07f; }
            set { SliderValue = (int)Math.Round(value * 100f); }
        }

        /// <summary>
        /// Tells the listeners the new zoom factor.
        /// </summary>
        protected override void OnSliderMoved(int value)
        {
            if (ZoomChanged != null)
            {
                ZoomChanged(this, new ZoomControlEventArgs(ZoomFactor));
            }
        }
    }
}
