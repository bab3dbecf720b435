using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;

using dwmLib;


namespace dwmGlassBar
{
    [DefaultEvent("ItemClicked"),ToolboxItem(true)]
    public class glassBar : UserControl
    {
        private Form _frmParent;
        private bool _compositionEnabled;
        private DwmMargins _frmMargins;
        private GlassBarRenderer _renderer;
        private glassBarItemCollection _items;

        private glassBarItem _mainItem;
        private glassBarItem _lastClicked;
        private glassBarItem _lastHovered;

        ToolTip _tooltip;

        /// <summary>
        /// Occurs when an Item is clicked.
        /// </summary>
        [Browsable(true)]
        public EventHandler<ItemClickedEventArgs> ItemClicked;

        private IContainer components;

        #region FireItemClickedEvent

        /// <summary>
        /// Fires the ItemClicked event.
        /// </summary>
        /// <param name="item">The clicked item.</param>
        protected void FireItemClickedEvent(glassBarItem item)
        {
            // With no handler attached, the click is dropped.
            if (ItemClicked != null)
                ItemClicked(this, new ItemClickedEventArgs() { Item = item });
        }

        #endregion

        private bool _useAnimations = true;
        private Padding _margin = new Padding(10,0,10,0);

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the glassBar class.
        /// </summary>
        /// <param name="parent">The parent <see cref="Form"/> for this object.</param>
        public glassBar(Form parent)
        {
            InitializeComponent();

            // One tooltip serves the whole control, and its text is swapped to the hovered item.
            // ShowAlways lets it appear while the form is inactive.
            this.components = new Container();
            this._tooltip = new ToolTip(this.components);
            this._tooltip.ShowAlways = true;

            // Initialize the Items collection.
            this._items = new glassBarItemCollection(this);

            this._renderer = new GlassBarRenderer(this);
            // This raises DockChanged, but with no parent yet UpdateDwmUI finds no form and does
            // nothing; glass is applied on Load.
            this.Dock = DockStyle.Bottom;


              ControlStyles styles = ControlStyles.AllPaintingInWmPaint |
                                   ControlStyles.OptimizedDoubleBuffer |
                                   ControlStyles.ResizeRedraw |
                                   ControlStyles.SupportsTransparentBackColor |
                                   ControlStyles.UserPaint;
                // Opaque stops the background from being painted, so only what OnPaint draws
                // covers the glass. This is decided once, from the form passed in.
                if (Dwm.DwmAvailable && Dwm.Glass[parent].Enabled)
                {
                    // When we have Transparency use this style.
                    styles |= ControlStyles.Opaque;
                }
                this.SetStyle(styles, true);      
            // Create Main Button.
            this.UpdateMainItem(true);
        }

        #endregion
        
        #region Event: Load

        /// <summary>
        /// Skipped in the designer so the hosting form is not changed.
        /// </summary>
        private void glassBar_Load(object sender, EventArgs e)
        {
            if(!this.DesignMode )
                // Update properties, have to wait until the window handle is created first.
                this.UpdateDwmUI();
        }

        #endregion

        #region Dock

        /// <summary>
        /// Determines the side of the control to which the toolbar is docked.
        /// </summary>
        [Category("Toolbar"),DefaultValue(typeof(DockStyle),"Bottom")]
        public override DockStyle Dock
        {
            // Only adds the DefaultValue attribute. Bottom matches the constructor, so the
            // designer does not serialize it.
            get
            {
                return base.Dock;
            }
            set
            {
                base.Dock = value;
            }
        }

        #endregion

        #region UseAnimations

        /// <summary>
        /// This Controls if animations on the Control are used.
        /// </summary>
        [DefaultValue(true), Category("Toolbar")]
        public bool UseAnimations
        {
            get
            {
                return this._useAnimations;
            }
            set
            {
                this._useAnimations = value;
            }
        }

        #endregion

        #region Menu Items Property

        /// <summary>
        /// Gets the Toolbar items.
        /// </summary>
        [Category("Toolbar"), Editor(typeof(System.ComponentModel.Design.CollectionEditor), typeof(System.Drawing.Design.UITypeEditor)), DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public glassBarItemCollection Items
        {
            get
            {
                return _items;
            }
        }

        #endregion

        #region Margin

        /// <summary>
        /// Gets or sets the MarginSize;
        /// </summary>
        [Category("Toolbar"), DefaultValue(typeof(Padding),"10, 0, 10, 0")]
        public Padding Margin
        {
            get { return _margin; }
            set 
            {
                if (_margin != value)
                {
                    _margin = value;
                    this.Invalidate();
                }
            }
        }

        #endregion

        #region Main Button Delegating Properties.

        /// <summary>
        /// Gets or sets the image that is displayed on a control's.
        /// </summary>
        [Category("Toolbar"),DefaultValue(null)]
        public Image MainButtonIcon
        {
            get
            {
                // _mainItem is created in the constructor, so these delegating properties never
                // see null.
                return this._mainItem.Icon;
            }
            set
            {
                this._mainItem.Icon = value;
            }
        }

        /// <summary>
        /// Gets or sets the text displayed on a control's.
        /// </summary>
        [Category("Toolbar"), DefaultValue(null)]
        public string MainButtonText
        {
            get
            {
                return this._mainItem.Text;
            }

            set
            {
                this._mainItem.Text = value;
            }
        }

        public glassBarItem MainItem
        {
            get
            {
                return _mainItem;
            }
        }
        #endregion

        private void UpdateMainItem(bool create)
        {
            // Creates the main item once. Later calls and a false argument leave it unchanged.
            if ( create && this._mainItem == null)
            {
                this._mainItem = new glassBarItem(GlassBarItemType.Main,GlassBarRenderer.GetImage("MainItemHover.png"));
                this._mainItem.Owner = this;
            }
        }
        #region UpdateDwmUI
        /// <summary>
        /// Updates the Owner form with the current properties.
        /// </summary>
        public void UpdateDwmUI()
        {

            this._frmParent = glassBar.GetParentForm(this);
            // Does nothing until the control sits inside a Form. In this file it runs from Load
            // and DockChanged, so the glass size follows the bar's size at those moments.
            if (this._frmParent != null)
            {
                // Update the glass properties on the parent.
                this._compositionEnabled = Dwm.Glass[this._frmParent].Enabled;
                // Starts from the parent's current margins, so only the docked side changes. That
                // side takes the bar's client height or width at the time of the call.
                this._frmMargins = Dwm.Glass[this._frmParent].Margins;

                switch (this.Dock)
                {
                    case DockStyle.Top:
                        this._frmMargins.TopHeight = this.ClientSize.Height;
                        break;
                    case DockStyle.Bottom:
                        this._frmMargins.BottomHeight = this.ClientSize.Height;
                        break;
                    case DockStyle.Left:
                        this._frmMargins.LeftWidth = this.ClientSize.Width;
                        break;
                    case DockStyle.Right:
                        this._frmMargins.RightWidth = this.ClientSize.Width;
                        break;
                    case DockStyle.Fill:
                        this._frmMargins = DwmMargins.EntireWindow;
                        break;
                    // With no docking, glass is restored and the method returns before margins or
                    // BackColor are touched.
                    case DockStyle.None:
                        // Do nothing, restore possibilites if needed.
                        Dwm.Glass[this._frmParent].Restore();
                        return;
                }
                Dwm.Glass[this._frmParent].Margins = this._frmMargins;
              
                // Change rendering metrics of the control if needed.
                if (this._compositionEnabled)
                {
                    // While composition is on, black is drawn as glass on the extended frame.
                    this.BackColor = Color.Black;
                }
                else
                {
                    this.BackColor = SystemColors.Control;
                }
            }
        }
        #endregion

        int GetItemsWidth(int cItems)
        {
            return GetItemsWidth(0, cItems);
        }
        
        /// <summary>
        /// Sums separator plus width for visible items from idx up to, but not including, cItems.
        /// Hidden items add nothing. Two visible 40-pixel items with a 5-pixel separator give 90.
        /// </summary>
        int GetItemsWidth(int idx,int cItems)
        {
            int width = 0;
            for (int i = idx; i < cItems; i++)
            {
                if(Items[i].Visible) width += this.Renderer.SeparatorWidth + this.Items[i].ClientRectangle.Width; 
            }
            return width;
        }

        /// <summary>
        /// Raises the Paint event.
        /// </summary>
        /// <param name="e">A PaintEventArgs containing event data.</param>
        protected override void OnPaint(PaintEventArgs e)
        {
            // Clear background on Designer surface.
            if (this.DesignMode)
            {
                e.Graphics.Clear(Color.LightBlue);
            }

            Graphics g = e.Graphics;
            g.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.AssumeLinear;
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.Default;

              // Get parts.
            Size partLeft = this._renderer.MeasureBarPart(BarPart.Left);
            Size partRight = this._renderer.MeasureBarPart(BarPart.Right);
            Size partCenter = this._renderer.MeasureBarPart(BarPart.Center);
            Size partThumb = this._renderer.MeasureBarPart(BarPart.Thumb);
            

            // Covers both end caps, the center part and two separators.
            int mainButtonWidth = partLeft.Width + partRight.Width + 2 * this.Renderer.SeparatorWidth + partCenter.Width;

            int totalButtonWidth = this.GetItemsWidth(this.Items.Count);
            int midpoint = totalButtonWidth / 2;
            
            int left = 0;
            while (left < this.Items.Count && this.GetItemsWidth( left) <midpoint ) left++;

            // The loop stops at the first prefix whose width reaches the midpoint, one more item
            // is then added, and the complement of that count becomes the number of items placed
            // left of the main button. Example: four visible 40-pixel items with a 5-pixel
            // separator give a total of 180 and a midpoint of 90; the loop stops at 2, this makes
            // 3, leftWidth is 135, and one item goes left. A loop that ran to the end, as with no
            // items or one, adds none, so every item goes right.
            if (left < this.Items.Count) left++;
            int leftWidth = this.GetItemsWidth(left) ;
            int separator = 20;
            // Each side is given leftWidth, and a fixed 20-pixel gap is added, on top of the main
            // button's width.
            int leftandright = (leftWidth * 2) + separator;
            left = this.Items.Count - left;

            
            int leftPadding = 0;
            int rightPadding = 0;
            if (left > 0)
            {
                // Each padding spreads the difference between leftWidth and that side's own width
                // over the side's items. In the four-item example the left item gets (135 - 45) /
                // 1 = 90 extra and the right side gets (135 - 135) / 3 = 0. The right-side divisor
                // equals the count before the complement, which the increment keeps at one or
                // more.
                leftPadding = (leftWidth- this.GetItemsWidth(left)) / left;
                 rightPadding = (leftWidth - this.GetItemsWidth(left,this.Items.Count))/(this.Items.Count-left);
            }
            
            // Calculate all sizes.

            Size actualSize = new Size(mainButtonWidth+leftandright, this.ClientSize.Height);
            // Centers the bar horizontally. The value goes negative when the control is narrower
            // than the bar.
            int barLeft = (this.ClientSize.Width-actualSize.Width)/2;
            
              // Parts are centered vertically, then shifted 2 pixels down. Items sit 4 pixels
              // below the bar top.
              int barTop = ((actualSize.Height - partLeft.Height) / 2)+2;
              int mainButtonTop = ((actualSize.Height - partCenter.Height) / 2)+2;
              int itemsTop = barTop + 4;
              // Offset of the center part from the bar's left edge that places it in the middle of
              // the bar.
              int mainButtonLeft =(actualSize.Width-partCenter.Width)/2;

            // Draw center Button (main).

              this._renderer.DrawBarPart(e.Graphics, new Rectangle(barLeft+mainButtonLeft, mainButtonTop, partCenter.Width, partCenter.Height), BarPart.Center);

                // Centers the main item inside the center part. Its Location is reassigned on
                // every paint.
                Point mainButtonDrawPoint = new Point((partCenter.Width - this._mainItem.ClientRectangle.Width) / 2, (partCenter.Height - this._mainItem.ClientRectangle.Height) / 2);
                this._mainItem.Location = new Point(barLeft + mainButtonLeft + mainButtonDrawPoint.X, mainButtonTop + mainButtonDrawPoint.Y);
                this._mainItem.Draw(g);

            // Draw left bar.
            Rectangle leftBarPosition = new Rectangle(barLeft+partLeft.Width, barTop, mainButtonLeft-partLeft.Width, partThumb.Height);
            _renderer.DrawBarPart(g, leftBarPosition, BarPart.Thumb);

            // The right strip starts at the center part's right edge and reuses the left strip's
            // width, so both sides stay symmetric.
            Rectangle rightBarPosition = new Rectangle(barLeft+mainButtonLeft +partCenter.Width, barTop, mainButtonLeft - partLeft.Width, partThumb.Height);
            _renderer.DrawBarPart(g, rightBarPosition, BarPart.Thumb);

            Rectangle leftCapPosition = new Rectangle(barLeft, barTop, partLeft.Width, partLeft.Height);
            _renderer.DrawBarPart(g, leftCapPosition, BarPart.Left);

            // The right cap is pulled in by one pixel from the bar's right end.
            Rectangle rightCapPosition = new Rectangle(barLeft + actualSize.Width - partRight.Width - 1, barTop, partRight.Width, partRight.Height);
            _renderer.DrawBarPart(g, rightCapPosition, BarPart.Right);

            // Item locations are assigned only here, on every paint. Items are drawn after the bar
            // parts so they appear on top of them.
            int progress = 0;
            int i;
            for (i = 0; i < this.Items.Count; i++)
            {
                if (i< left)
                {
                    Items[i].Location = new Point(barLeft + partLeft.Width + progress, itemsTop);
                    progress += this._renderer.SeparatorWidth + Items[i].ClientRectangle.Width + leftPadding; 
                    
                }
                else
                {
                    // The first right-side item restarts the running offset at 10 pixels past the
                    // center part and two separators.
                    if(left == i)
                    {
                        progress = 10;
                    }
                       Items[i].Location = new Point(barLeft + mainButtonLeft + partCenter.Width + Renderer.SeparatorWidth + Renderer.SeparatorWidth + progress, itemsTop);
                    progress += this._renderer.SeparatorWidth + Items[i].ClientRectangle.Width + rightPadding;
                }
                Items[i].Draw(g);
            }

        
                       
        }

        #region GetParentForm

        public static Form GetParentForm(Control c)
        {
            Form f = null;

            // Starts at the parent, so c itself is never returned. The nearest Form ancestor wins,
            // and null means the control is not inside a form yet.
            while((c = c.Parent) != null)
            {
                f = c as Form;
                if (f != null)
                    return f;
            }

            return null;
        }

        #endregion

        public GlassBarRenderer Renderer
        {
            get { return _renderer; }
        }


        #region Mouse Events

        private void glassBar_MouseLeave(object sender, EventArgs e)
        {

            // Only the hover state is reset; a pressed item keeps its state until MouseUp.
            if (_lastHovered != null)
            {
                this._lastHovered.CurrentState = DrawState.Normal;
                this._lastHovered = null;
                this._tooltip.SetToolTip(this, string.Empty);
            }
        }

        private void glassBar_MouseMove(object sender, MouseEventArgs e)
        {
            glassBarItem item = this.GetItem();
            // While the mouse is captured, as during a press, hover is frozen so the pressed item
            // keeps its Pushed state.
            if (!this.Capture)
            {
                // Hover the current item.
                if (item != this._lastHovered)
                {
                    if (this._lastHovered != null)
                    {
                        this._tooltip.SetToolTip(this, string.Empty);
                        this._lastHovered.CurrentState = DrawState.Normal;
                    }

                    if (item != null)
                    {
                        // Only items that can take focus get a tooltip.
                        if (item.CanFocus)
                        {
                            this._tooltip.SetToolTip(this, item.Text);
                        }
                        item.CurrentState = DrawState.Hot;
                    }
                }
                this._lastHovered = item;
            }
        }

        private void glassBar_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                glassBarItem item = this.GetItem();

                // Push the Menu Item if we clicked on it.
                if (item != null && item != this._lastClicked)
                {
                    if (this._lastClicked != null)
                    {
                        this._lastClicked.CurrentState = DrawState.Normal;
                    }
                    item.CurrentState = DrawState.Pushed;
                }
                // Recorded even when null, so a press on empty space yields no click on release.
                this._lastClicked = item;
              

            }
        }

        private void glassBar_MouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                glassBarItem item = this.GetItem();

              
                // A click fires only for an enabled item that was both pressed and released over.
                // It returns to Hot because the cursor is still on it.
                if (this._lastClicked != null && this._lastClicked.Enabled == true)
                {
                    // Fire an event if the user released the mouse button inside of the item.
                    if (item == this._lastClicked)
                    {
                        this._lastClicked.CurrentState = DrawState.Hot;
                        FireItemClickedEvent(item);
                    }
                    else
                        this._lastClicked.CurrentState = DrawState.Normal;
                }

                // Cleared after every left release, whether or not a click fired.
                this._lastClicked = null;
            }
        }

        private glassBarItem GetItem()
        {
                 // Uses the current cursor position rather than the event's. A zero-size rectangle
                 // makes Contains include the right and bottom edges.
                 Point p = this.PointToClient(Control.MousePosition);
                 Rectangle pointRectangle = new Rectangle(p, Size.Empty);

                 // The main item is tested first, so it wins where it overlaps another item.
                 // Hidden and disabled items are never returned.
                 if (_mainItem.ClientRectangle.Contains(pointRectangle) && _mainItem.CanFocus) return _mainItem;
                    foreach (glassBarItem item in Items)
                        if (item.ClientRectangle.Contains(pointRectangle) && item.CanFocus)
                            return item;
            return null;
        }

        #endregion

        private void glassBar_DockChanged(object sender, EventArgs e)
        {
            if(!this.DesignMode)
                this.UpdateDwmUI();

        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // glassBar
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "glassBar";
            this.Size = new System.Drawing.Size(377, 87);
            this.Load += new System.EventHandler(this.glassBar_Load);
            this.DockChanged += new System.EventHandler(this.glassBar_DockChanged);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.glassBar_MouseDown);
            this.MouseLeave += new System.EventHandler(this.glassBar_MouseLeave);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.glassBar_MouseMove);
            this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.glassBar_MouseUp);
            this.ResumeLayout(false);
        }
    
    
        #region ItemClickedEventArgs
 
        /// <summary>
        /// EventArgs for the ItemClicked event.
        /// </summary>
        public class ItemClickedEventArgs : EventArgs
        {
            /// <summary>
            /// The toolbar item instance.
            /// </summary>
            public glassBarItem Item { get; internal set; }
        }

        #endregion
        }
}
