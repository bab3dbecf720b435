/*
 * Draws the gadget's Text in its own font, can resize the gadget to fit that text, and places the
 * text inside Size according to TextAlign. The font is loaded lazily: UpdateInternal creates and
 * measures it only while the dirty flag is set, and Reset sets that flag again when the renderer
 * changes. OnPaint first runs the base fade step so Alpha is current, then sizes the gadget, draws
 * the shared background, and finally draws the text at an offset computed from Size and the
 * measured text size.
 */
using Rendering;
using System.Drawing;

namespace ScrollZoomWindow
{
    /// <summary>
    /// Single-line text gadget that can size itself to its text and align it within its bounds.
    /// </summary>
    public class MyLabel : MyGadget
    {
        #region Fields
       
        private IFont _internalFont;

        private SizeF _textSize = new SizeF();
        
        /// <summary>
        /// Starts true so that the first paint loads the font even if Reset has never been called.
        /// </summary>
        private bool _dirty = true;
        #endregion
        
        /// <summary>
        /// The 200x30 default only holds until the first paint, because AutoSize starts true and
        /// replaces Size with the text size plus padding.
        /// </summary>
        public MyLabel(string text)
            : base(text)
        {

            Size = new Size(200, 30);
            AutoSize = true;
            TextAlign = ContentAlignment.TopLeft;
        }

        public virtual ContentAlignment TextAlign
        {
            get;
            set;
        }

        public virtual bool AutoSize
        {
            get;
            set;
        }

        /// <summary>
        /// Once the dirty flag is cleared this does nothing, so assigning a new Font has no visible
        /// effect until Reset runs.
        /// </summary>
        public void UpdateInternal(IRenderer renderer)
        {
            if (_dirty)
            {
                _internalFont = renderer.LoadFont(Font.Name, Font.Size, Font.Style);
                _textSize = renderer.MeasureString(Text, _internalFont);
                _dirty = false;
            }
        }

        public override void Reset(IRenderer renderer)
        {
            // The flag is set before the call so the font is rebuilt on the new renderer rather
            // than kept from the old one.
            _dirty = true;
            UpdateInternal(renderer);
        }

        public SizeF TextSize
        {
            get
            {
                return _textSize;
            }
            private set
            {
                _textSize = value;
            }
        }

        public override void OnPaint(IRenderer renderer)
        {
            base.OnPaint(renderer);
            UpdateInternal(renderer);
            // Text is measured every paint, so changes to Text are picked up without Reset; font
            // changes still need Reset.
            TextSize = renderer.MeasureString(Text, _internalFont);

            if (AutoSize)
            {
                // AutoSize adds 10 px of width and 5 px of height of padding around the measured
                // text.
                Size = new Size((int)_textSize.Width + 10, (int)_textSize.Height + 5);
            }

            // The background is drawn after AutoSize, so it covers the size just computed.
            DrawGadgetBackground(this, renderer);
                        

            // Multiplies the colour's own alpha by the fade Alpha, so a colour with A = 128 at
            // Alpha 0.5 draws at about 0.25.
            renderer.Alpha = (Color.A / 255f) * Alpha;
            renderer.Color = Color;
            // Offsets use integer halves of Size; for example MiddleCenter with Size 200x30 and
            // text 80x14 draws at (100 - 40, 15 - 7) = (60, 8).
            switch (TextAlign)
            {
                case ContentAlignment.TopLeft:
                    renderer.DrawText(Text, 0, 0, _internalFont);
                    break;
                case ContentAlignment.TopCenter:
                    renderer.DrawText(Text, Size.Width / 2 - _textSize.Width / 2, 0, _internalFont);
                    break;
                case ContentAlignment.TopRight:
                    renderer.DrawText(Text, Size.Width - _textSize.Width, 0, _internalFont);
                    break;

                case ContentAlignment.MiddleLeft:
                    renderer.DrawText(Text, 0, Size.Height / 2 - _textSize.Height / 2, _internalFont);
                    break;
                case ContentAlignment.MiddleCenter:
                    renderer.DrawText(Text, Size.Width / 2 - _textSize.Width / 2, Size.Height / 2 - _textSize.Height / 2, _internalFont);
                    break;
                case ContentAlignment.MiddleRight:
                    renderer.DrawText(Text, Size.Width - _textSize.Width, Size.Height / 2 - _textSize.Height / 2, _internalFont);
                    break;

                case ContentAlignment.BottomLeft:
                    renderer.DrawText(Text, 0, Size.Height - _textSize.Height, _internalFont);
                    break;
                case ContentAlignment.BottomCenter:
                    renderer.DrawText(Text, Size.Width / 2 - _textSize.Width / 2, Size.Height - _textSize.Height, _internalFont);
                    break;
                case ContentAlignment.BottomRight:
                    renderer.DrawText(Text, Size.Width - _textSize.Width, Size.Height - _textSize.Height, _internalFont);
                    break;
            }
        }
    }
}
