/*
 * Base class for the drawable gadgets. It holds appearance and layout properties, a time-based
 * fade state that drives Alpha and Visible, and a helper that paints a gadget's border and
 * background. Constructing any gadget adds it to MyGui.Gadgets, which is how MyGui finds it to
 * reset and render it. Subclasses call base.OnPaint first, so the fade updates Alpha before they
 * draw with it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rendering;
using System.Drawing;

namespace ScrollZoomWindow
{
    public class MyGadget
    {
        public MyGadget(string text)
        {
            Text = text;
            Font = new Font("Arial", 12, FontStyle.Regular);
            Name = string.Empty;
            Visible = true;
            Parent = null;
            Color = Color.White;
            // The background is white but fully transparent by default, so it shows nothing until
            // a visible alpha is set.
            BackColor = Color.FromArgb(0, Color.White);
            Controls = new List<MyGadget>();

            Alpha = 1;
            FadeInTime = 1000;
            FadeOutTime = 1000;
            FadeDelay = 1000;
            // Every instance registers itself globally and is never removed.
            MyGui.Gadgets.Add(this);
        }

        public virtual bool AllowDrop
        {
            get;
            set;
        }

        public virtual Color BackColor
        {
            get;
            set;
        }

        public Rectangle Bounds
        {
            get;
            set;
        }

        public Size Size
        {
            get;
            set;
        }

        public Point Location
        {
            get;
            set;
        }

        public List<MyGadget> Controls
        {
            get;
            set;
        }

        public bool Enabled
        {
            get;
            set;
        }

        public virtual Font Font
        {
            get;
            set;
        }

        public string Name
        {
            get;
            set;
        }

        public string Text
        {
            get;
            set;
        }

        public MyGadget Parent
        {
            get;
            set;
        }

        public Color Color
        {
            get;
            set;
        }

        public Color BorderColor
        {
            get;
            set;
        }

        public bool BorderEnabled
        {
            get;
            set;
        }

        public float BorderWidth
        {
            get;
            set;
        }

        public float Alpha
        {
            get;
            set;
        }

        public bool FadeEnabled
        {
            get;
            set;
        }

        public int FadeInTime
        {
            get;
            set;
        }

        public int FadeOutTime
        {
            get;
            set;
        }

        public bool Visible 
        {
            get;
            set;
        }

        public int FadeDelay
        {
            get;
            set;
        }

        /// <summary>
        /// No-op hook. MyGui calls it with the current renderer, and subclasses reload
        /// renderer-owned resources here.
        /// </summary>
        public virtual void Reset(IRenderer r)
        {
        }

        /// <summary>
        /// Starts a fade-in from now, makes the gadget visible at once, and cancels any fade-out in
        /// progress.
        /// </summary>
        public void FadeIn()
        {
            _fadeIn = true;
            _fadeOut = false;
            // Uses the clock in milliseconds since year 1, so a fade may run across midnight.
            _fadeTime = DateTime.UtcNow.Ticks / (double)TimeSpan.TicksPerMillisecond;
            Visible = true;
        }

        /// <summary>
        /// Starts a fade-out from now. Visible stays true until OnPaint drives Alpha to 0.
        /// </summary>
        public void FadeOut()
        {
            _fadeIn = false;
            _fadeOut = true;
            _fadeTime = DateTime.UtcNow.Ticks / (double)TimeSpan.TicksPerMillisecond;
        }

        /// <summary>
        /// Start of the current fade in milliseconds, shared by both directions.
        /// </summary>
        private double _fadeTime;

        /// <summary>
        /// The flags are set by FadeIn and FadeOut and cleared by OnPaint when a fade completes; at
        /// most one of them is true at a time.
        /// </summary>
        private volatile bool _fadeIn;

        private volatile bool _fadeOut;

        /// <summary>
        /// A fade advances only when the gadget is painted; without paints, Alpha stays where it
        /// was.
        /// </summary>
        public virtual void OnPaint(IRenderer renderer)
        {
            if (_fadeIn)
            {
                double time = (DateTime.UtcNow.Ticks / (double)TimeSpan.TicksPerMillisecond - _fadeTime);
                // Clamps elapsed time against FadeInTime; Alpha is capped at 1 on the next line
                // anyway.
                time = Math.Min(time, FadeInTime);
                
                // Alpha rises linearly, so 500 ms into a 1000 ms fade-in gives 0.5. The flag
                // clears once Alpha reaches exactly 1.
                Alpha = Math.Min(1, (float)time / FadeInTime);
               
                if (Alpha > 0)
                {
                    Visible = true;
                    if (Alpha == 1)
                    {
                        _fadeIn = false;
                    }
                }
            }
            else if (_fadeOut)
            {
                double time = (DateTime.UtcNow.Ticks / (double)TimeSpan.TicksPerMillisecond - _fadeTime);
                // For the first FadeDelay milliseconds Alpha is left unchanged, and after that it
                // falls linearly. With the defaults it is 0.5 at 1500 ms and reaches 0 at 2000 ms,
                // which hides the gadget.
                time -= FadeDelay;
                if (time > 0)
                {
                    Alpha = Math.Max(0, 1 - (float)time / FadeOutTime);


                    if (Alpha == 0)
                    {
                        _fadeOut = false;
                        Visible = false;
                    }
                }
                
            }
        }

        /// <summary>
        /// Draws relative to the renderer's current origin. Each colour's own alpha is scaled by
        /// the gadget's Alpha.
        /// </summary>
        public static void DrawGadgetBackground(MyGadget g, IRenderer renderer)
        {
            renderer.Blending = BlendMode.Normal;
            renderer.Scaling = new SizeF(1, 1);
            renderer.Rotation = 0;

            if (g.BorderEnabled)
            {
                renderer.Alpha = (g.BorderColor.A / 255f) * g.Alpha;
                renderer.Color = g.BorderColor;
                // The border is a filled rectangle that extends BorderWidth past every side and is
                // then covered by the background. BorderWidth 2 on a 100×20 gadget gives a 104×24
                // rectangle at (-2, -2).
                renderer.DrawFilledRectangle(-g.BorderWidth, -g.BorderWidth, g.Size.Width + g.BorderWidth * 2f, g.Size.Height + g.BorderWidth * 2f);
            }

            renderer.Alpha = (g.BackColor.A / 255f) * g.Alpha;
            renderer.Color = g.BackColor;
            renderer.DrawFilledRectangle(0, 0, g.Size.Width, g.Size.Height);
        }
    }
}
