namespace Scan2Docx
{
    /// <summary>
    /// A slider between min and max (contrast, iris); the listener writes the value.
    /// </summary>
    public class ContrastSlider : SliderWindow
    {
        /// <summary>
        /// Raised when the user moves the slider.
        /// </summary>
        public event System.EventHandler<ContrastSliderEventArgs> ContrastChanged;

        /// <summary>
        /// Creates the slider for the range min..max.
        /// </summary>
        public ContrastSlider(int min, int max)
            : base(min, max)
        {
        }

        /// <summary>
        /// The value the slider shows.
        /// </summary>
        public int Contrast
        {
            get { return SliderValue; }
            set { SliderValue = value; }
        }

        /// <summary>
        /// Tells the listeners the new value.
        /// </summary>
        protected override void OnSliderMoved(int value)
        {
            if (ContrastChanged != null)
            {
                ContrastChanged(this, new ContrastSliderEventArgs(value));
            }
        }
    }
}
