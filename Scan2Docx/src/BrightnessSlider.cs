using IScanner;

namespace Scan2Docx
{
    /// <summary>
    /// The brightness slider: moves the camera's brightness property within its range and writes
    /// every change into it.
    /// </summary>
    public class BrightnessSlider : SliderWindow
    {
        private IRangeProperty _property;

        /// <summary>
        /// Raised after a new brightness has been written into the property.
        /// </summary>
        public event System.EventHandler<BrightnessSliderEventArgs> BrightnessChanged;

        /// <summary>
        /// Creates the slider for the brightness property.
        /// </summary>
        public BrightnessSlider(IRangeProperty property)
            : base(property.Minimum, property.Maximum)
        {
            _property = property;
            SliderValue = property.Value;
        }

        /// <summary>
        /// Writes the value into the property and tells the listeners.
        /// </summary>
        protected override void OnSliderMoved(int value)
        {
            _property.Value = value;
            if (BrightnessChanged != null)
            {
                BrightnessChanged(this, new BrightnessSliderEventArgs(value));
            }
        }
    }
}
