using System;
using System.Windows.Forms;

namespace Scan2Docx
{
    /// <summary>
    /// A small borderless window with one slider, shown above a glass bar item (zoom, brightness,
    /// contrast, iris); the main window closes it when it loses the focus.
    /// </summary>
    public partial class SliderWindow : Form
    {
        /// <summary>
        /// Creates the window with a slider from minimum to maximum.
        /// </summary>
        public SliderWindow(int minimum, int maximum)
        {
            InitializeComponent();
            trackBar.Minimum = minimum;
            trackBar.Maximum = maximum;
            trackBar.TickFrequency = Math.Max(1, (maximum - minimum) / 10);
        }

        /// <summary>
        /// The slider's position, kept inside its range.
        /// </summary>
        protected int SliderValue
        {
            get { return trackBar.Value; }
            set { trackBar.Value = Math.Max(trackBar.Minimum, Math.Min(trackBar.Maximum, value)); }
        }

        /// <summary>
        /// Called when the user moves the slider.
        /// </summary>
        protected virtual void OnSliderMoved(int value)
        {
        }

        private void trackBar_Scroll(object sender, EventArgs e)
        {
            lblValue.Text = trackBar.Value.ToString();
            OnSliderMoved(trackBar.Value);
        }

        private void trackBar_ValueChanged(object sender, EventArgs e)
        {
            lblValue.Text = trackBar.Value.ToString();
        }
    }
}
