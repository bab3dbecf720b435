using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;

namespace dwmGlassBar
{
    /// <summary>
    /// One button or separator of a <see cref="glassBar"/>. The bar lays it out, hit-tests it and
    /// has it draw itself, so it is a component, not a control.
    /// </summary>
    [ToolboxItem(false), DesignTimeVisible(false)]
    public class glassBarItem : Component
    {
        private static readonly Size NormalSize = new Size(32, 32);
        private static readonly Size MainSize = new Size(60, 44);
        private const int SeparatorItemWidth = 8;

        private Image _icon;
        private bool _visible = true;
        private bool _enabled = true;
        private bool _isSeparator;
        private DrawState _currentState = DrawState.Normal;

        /// <summary>
        /// Initializes a new instance of the glassBarItem class as a normal item.
        /// </summary>
        public glassBarItem()
            : this(GlassBarItemType.Normal, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the glassBarItem class.
        /// </summary>
        /// <param name="type">The kind of item.</param>
        /// <param name="icon">The image drawn on the item.</param>
        public glassBarItem(GlassBarItemType type, Image icon)
        {
            Type = type;
            _icon = icon;
        }

        /// <summary>
        /// Gets or sets the kind of item: the central main item or a normal one.
        /// </summary>
        [DefaultValue(GlassBarItemType.Normal)]
        public GlassBarItemType Type { get; set; }

        /// <summary>
        /// Gets or sets the image drawn on the item.
        /// </summary>
        [DefaultValue(null)]
        public Image Icon
        {
            get { return _icon; }
            set { _icon = value; Redraw(); }
        }

        /// <summary>
        /// Gets or sets the item's text, shown as its tooltip.
        /// </summary>
        [DefaultValue(null), Localizable(true)]
        public string Text { get; set; }

        /// <summary>
        /// Gets or sets the bar that shows the item.
        /// </summary>
        [Browsable(false)]
        public glassBar Owner { get; set; }

        /// <summary>
        /// Gets or sets whether the item is shown. A hidden item takes no room and is never hit.
        /// </summary>
        [DefaultValue(true)]
        public bool Visible
        {
            get { return _visible; }
            set { _visible = value; Redraw(); }
        }

        /// <summary>
        /// Gets or sets whether the item can be clicked. A separator never can.
        /// </summary>
        [DefaultValue(true)]
        public bool Enabled
        {
            get { return _enabled && !_isSeparator; }
            set { _enabled = value; Redraw(); }
        }

        /// <summary>
        /// Gets or sets whether the item is a separator between groups of items.
        /// </summary>
        [DefaultValue(false)]
        public bool IsSeparator
        {
            get { return _isSeparator; }
            set { _isSeparator = value; Redraw(); }
        }

        /// <summary>
        /// Gets whether the item takes the mouse: shown and enabled.
        /// </summary>
        [Browsable(false)]
        public bool CanFocus
        {
            get { return Visible && Enabled; }
        }

        /// <summary>
        /// Gets or sets the item's top left corner in bar coordinates; the bar sets it on paint.
        /// </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Point Location { get; set; }

        /// <summary>
        /// Gets the item's bounds in bar coordinates.
        /// </summary>
        [Browsable(false)]
        public Rectangle ClientRectangle
        {
            get
            {
                Size size = _isSeparator ? new Size(SeparatorItemWidth, NormalSize.Height) : Type == GlassBarItemType.Main ? MainSize : NormalSize;
                return new Rectangle(Location, _visible ? size : Size.Empty);
            }
        }

        /// <summary>
        /// Gets or sets the look the item is drawn with: normal, hot (hovered) or pushed.
        /// </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public DrawState CurrentState
        {
            get { return _currentState; }
            set
            {
                if (_currentState != value)
                {
                    _currentState = value;
                    Redraw();
                }
            }
        }

        /// <summary>
        /// Draws the item at its location: a separator line, or the state's highlight and the icon,
        /// greyed while the item or its bar is disabled.
        /// </summary>
        public void Draw(Graphics g)
        {
            if (!_visible)
            {
                return;
            }
            Rectangle r = ClientRectangle;
            if (_isSeparator)
            {
                int x = r.X + r.Width / 2;
                g.DrawLine(SystemPens.ControlDark, x, r.Top + 4, x, r.Bottom - 4);
                g.DrawLine(SystemPens.ControlLightLight, x + 1, r.Top + 4, x + 1, r.Bottom - 4);
                return;
            }
            DrawState state = Enabled && (Owner == null || Owner.Enabled) ? _currentState : DrawState.Disabled;
            if (state == DrawState.Hot || state == DrawState.Pushed || state == DrawState.Checked)
            {
                using (Brush brush = new SolidBrush(Color.FromArgb(state == DrawState.Hot ? 80 : 150, SystemColors.Highlight)))
                {
                    g.FillRectangle(brush, r);
                }
                g.DrawRectangle(SystemPens.Highlight, r.X, r.Y, r.Width - 1, r.Height - 1);
                string art = (Type == GlassBarItemType.Main ? "MainItem" : "Item") + (state == DrawState.Hot ? "Hover" : "Pushed") + ".png";
                g.DrawImage(GlassBarRenderer.GetImage(art), r);
            }
            if (_icon != null)
            {
                // The icon at its own size, shrunk to fit, centered.
                Size size = new Size(Math.Min(_icon.Width, r.Width - 4), Math.Min(_icon.Height, r.Height - 4));
                Rectangle iconBounds = new Rectangle(r.X + (r.Width - size.Width) / 2, r.Y + (r.Height - size.Height) / 2, size.Width, size.Height);
                using (ImageAttributes attributes = new ImageAttributes())
                {
                    if (state == DrawState.Disabled)
                    {
                        // Grey and faint.
                        attributes.SetColorMatrix(new ColorMatrix(new float[][]
                        {
                            new float[] { 0.3f, 0.3f, 0.3f, 0, 0 },
                            new float[] { 0.59f, 0.59f, 0.59f, 0, 0 },
                            new float[] { 0.11f, 0.11f, 0.11f, 0, 0 },
                            new float[] { 0, 0, 0, 0.4f, 0 },
                            new float[] { 0, 0, 0, 0, 1 },
                        }));
                    }
                    g.DrawImage(_icon, iconBounds, 0, 0, _icon.Width, _icon.Height, GraphicsUnit.Pixel, attributes);
                }
            }
        }

        /// <summary>
        /// Has the owning bar repaint.
        /// </summary>
        private void Redraw()
        {
            if (Owner != null)
            {
                Owner.Invalidate();
            }
        }
    }
}
