using System.Windows.Forms;

namespace dwmGlassBar
{
    public enum BarPart
    {
        /// <summary>
        /// The four pieces measured and drawn in OnPaint: both end caps, the part behind the main
        /// button, and the strips between them.
        /// </summary>
        Left, Right, Center,Thumb
    }
    /// <summary>
    /// Defines the BarItem Types.
    /// </summary>
    public enum GlassBarItemType
    {
        /// <summary>
        /// A Glass Bar Item.
        /// </summary>
        Normal,
        /// <summary>
        /// Used for the central main button.
        /// </summary>
        Main,
        Left,
        Right
    }
    /// <summary>
    /// Defines the DrawState of a BarItem.
    /// </summary>
    public enum DrawState
    {
        /// <summary>
        /// Normal Draw State.
        /// </summary>
        Normal,
        /// <summary>
        /// Pushed Draw State.
        /// </summary>
        Pushed,
        /// <summary>
        /// Mouse hovering this item.
        /// </summary>
        Hot,
        /// <summary>
        /// Item disabled.
        /// </summary>
        Disabled,
        /// <summary>
        /// Checked.
        /// </summary>
        Checked,
    }
}
