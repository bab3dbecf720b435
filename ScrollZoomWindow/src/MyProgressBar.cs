/*
 * Draws a segmented progress bar with a caption above it, on top of the base gadget fade. Value,
 * Minimum and Maximum are kept so that Minimum ≤ Value ≤ Maximum, with each setter clamping what
 * it changes. Painting fills a background box covering both bar and caption, outlines the bar if a
 * border is enabled, and draws one segment per filled step. It then centres the caption above the
 * bar. The font is cached until Reset.
 */
using System;
using System.Linq;
using Rendering;
using System.Drawing;

namespace ScrollZoomWindow
{
    public class MyProgressBar : MyGadget
    {
        #region Fields
        
        int _value;

        int _minimum;

        int _maximum;

        private IFont _internalFont;

        private SizeF _textSize = new SizeF();

        private bool _dirty = true;
        #endregion
        
        public MyProgressBar()
            : base(string.Empty)
        {
            _minimum = 0;
            _maximum = 100;
        }

        public MyProgressBar(string text)
            : base(text)
        {
            _minimum = 0;
            _maximum = 100;
        }

        public int Value
        {
            get
            {
                return _value;
            }
            set
            {
                // Value is clamped to the current range; changing Minimum or Maximum later
                // re-clamps it.
                _value = Math.Max(Math.Min(Maximum, value), Minimum);
            }
        }

        public int Minimum
        {
            get
            {
                return _minimum;
            }
            set
            {
                // Minimum cannot exceed Maximum. Setting 150 while Maximum is 100 stores 100 and
                // raises Value to 100.
                _minimum = Math.Min(_maximum, value);
                _value = Math.Max(_value, _minimum);
            }
        }

        public int Maximum
        {
            get
            {
                return _maximum;
            }
            set
            {
                // Likewise, Maximum cannot fall below Minimum, and it pulls Value down with it.
                _maximum = Math.Max(_minimum, value);
                _value = Math.Min(_value, _maximum);
            }
        }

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
            _dirty = true;
            UpdateInternal(renderer);
        }

        public override void OnPaint(IRenderer renderer)
        {
            base.OnPaint(renderer);
            UpdateInternal(renderer);
            _textSize = renderer.MeasureString(Text, _internalFont);
           
            renderer.Blending = BlendMode.Normal;
            renderer.Scaling = new SizeF(1, 1);
            renderer.Rotation = 0;

            renderer.Alpha = (BackColor.A / 255f) * Alpha;
            renderer.Color = BackColor;
            // The background extends 5 pixels beyond the bar on each side and upward over the
            // caption height plus a 2-pixel gap, so bar and caption share one box.
            renderer.DrawFilledRectangle(-5, -_textSize.Height - 2 - 5, Size.Width + 10, Size.Height + 5 + _textSize.Height + 2 + 5);
   
            if (BorderEnabled)
            {
                renderer.Alpha = (BorderColor.A / 255f) * Alpha;
                renderer.Color = BorderColor;
                renderer.LineWidth = BorderWidth;
                renderer.DrawRectangle(new RectangleF(0, 0, Size.Width, Size.Height));
                // Sets the line width back to 1 after drawing the outline at BorderWidth.
                renderer.LineWidth = 1;
            }

            
            int width = Size.Width;
            int height = Size.Height;

            int percent = Value;

            int bar = 5;
           
            // Segments are spaced 5 pixels apart and drawn 3 pixels wide. A 200-pixel bar with
            // BorderWidth 1 has 199 / 5 = 39 slots, and Value 50 in the range 0..100 fills 19 of
            // them.
            int fullbars = (int)((width - BorderWidth) / bar);
            // The fraction of the range from Minimum; an empty range (Maximum equals Minimum) is full.
            int filledBars = Maximum == Minimum ? fullbars : (int)(fullbars * ((percent - Minimum) / (float)(Maximum - Minimum)));

            renderer.Alpha = (Color.A / 255f) * Alpha;
            renderer.Color = Color;
            for (int i = 0; i < filledBars; i++)
            {
                renderer.DrawFilledRectangle(2 + i * bar, 2, bar-2, height-4);
            }

            // At Maximum the space after the last segment is filled too, so the fill ends two
            // pixels from the right edge. With 39 segments on 200 pixels, the extra block starts
            // at 197 and is 1 pixel wide.
            if (percent == Maximum)
            {
                int fullWidth = width - (2 + bar * filledBars)-2;
                renderer.DrawFilledRectangle(2 + filledBars * bar, 2, fullWidth, height-4);
            }

            // The caption is drawn in the bar colour still set on the renderer, centred
            // horizontally, with its bottom 2 pixels above the bar.
            renderer.DrawText(Text, Size.Width / 2 - _textSize.Width / 2, -_textSize.Height - 2, _internalFont);
        }
    }
}
