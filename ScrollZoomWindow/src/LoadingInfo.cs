/*
 * Draws a rotating loading spinner: twelve dots on a circle of radius 50 around the gadget's
 * origin, with the text centred inside. The renderer font is loaded once and cached until Reset
 * marks it stale. Each OnPaint first runs the base fade logic, then advances the spinner counter
 * and draws.
 */
using Rendering;
using System.Drawing;

namespace ScrollZoomWindow
{
    public class LoadingInfo : MyGadget
    {
        #region Fields
       
        private IFont _internalFont;

        /// <summary>
        /// Spinner phase. It grows by 0.3 per paint and wraps to 0 at 12, so its integer part, the
        /// position of the brightest dot, moves one place every three or four paints.
        /// </summary>
        float LoadingCount;
        
        private SizeF _textSize = new SizeF();
        
        private bool _dirty = true;
        #endregion
        
        public LoadingInfo()
            : base("LOADING")
        {
            Size = new Size(100, 100);
            Font = new Font("Arial", 10, FontStyle.Bold);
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
        /// Loads the font and measures the text only when marked dirty, so the renderer font is
        /// created once per Reset rather than on every paint.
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
            TextSize = renderer.MeasureString(Text, _internalFont);
           
            renderer.Blending = BlendMode.Normal;
            renderer.Scaling = new SizeF(1, 1);
            renderer.Rotation = 0;

            renderer.Color = Color;
            renderer.Alpha = (Color.A / 255f) * Alpha;

            int numParts = 12;
            
            int degrees = 360 / numParts;
            LoadingCount += 0.3f;
            if (LoadingCount >= numParts)
            {
                LoadingCount = 0;
            }

            int LoadingAngle = (int)LoadingCount;
            for (int j = 0; j < numParts; j++)
            {
                float x = -Util.Math2.Sin(LoadingAngle * degrees) * 50;
                float y = Util.Math2.Cos(LoadingAngle * degrees) * 50;
                // perc falls from 1 for j = 0 to 1/12 for the last dot. The leading dot is
                // therefore 12 across with brightness 255, and the trailing one about 6.5 across
                // with brightness 112.
                float perc = 1 - j / (float)numParts;

                float diameter = 12 * (0.5f + 0.5f * perc);
                float radius = diameter * 0.5f + 0.5f;

                int bright = (int)(100 + perc * 155);

                // Each dot is a grey oval with a brighter oval two pixels smaller drawn over it,
                // which leaves a one-pixel rim.
                renderer.Color = Color.FromArgb(100, 100, 100);
                renderer.DrawOval(x - radius, y - radius, diameter, diameter);

                renderer.Color = Color.FromArgb(bright, bright, bright);
                renderer.DrawOval(x - (radius-1), y - (radius-1), diameter-2, diameter-2);

                // Steps backward around the circle, wrapping from 0 to 11, so the dimmer dots
                // trail behind the leading one.
                LoadingAngle--;
                if (LoadingAngle < 0)
                {
                    LoadingAngle = numParts - 1;
                }
            }

            renderer.Color = Color.White;
            // Centres the text on the origin using the size measured during this paint.
            renderer.DrawText(Text, -_textSize.Width / 2, -_textSize.Height / 2, _internalFont);
        }
    }
}
