using System.Collections.ObjectModel;

namespace dwmGlassBar
{
    /// <summary>
    /// The items of a <see cref="glassBar"/>, in the order the bar lays them out.
    /// </summary>
    public class glassBarItemCollection : Collection<glassBarItem>
    {
        private readonly glassBar _owner;

        /// <summary>
        /// Initializes a new instance of the glassBarItemCollection class.
        /// </summary>
        /// <param name="owner">The bar that shows the items.</param>
        public glassBarItemCollection(glassBar owner)
        {
            _owner = owner;
        }

        /// <summary>
        /// Adds an item to the bar and redraws the bar.
        /// </summary>
        protected override void InsertItem(int index, glassBarItem item)
        {
            item.Owner = _owner;
            base.InsertItem(index, item);
            _owner.Invalidate();
        }
    }
}
