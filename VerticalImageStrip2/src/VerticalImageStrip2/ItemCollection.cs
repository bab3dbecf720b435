/*
 * Keeps a strip's image items in a linked list and ties each added item to the owning VImageStrip.
 * Each add also stores the item's own list node, so batch removal can unlink items without
 * searching. Adds, Clear and RemoveRange, and Remove when the item is present, raise a single-item
 * or batch event and then invalidate the owner so it repaints.
 */
using System;
using System.Collections.Generic;
using System.Linq;
namespace VerticalImageStrip2
{
    public class ItemCollection : LinkedList<ImageItem>
    {
        private VImageStrip _owner;

        public ItemCollection(VImageStrip owner)
        {
            _owner = owner;
        }

        #region Events
        public event EventHandler<ItemCollectionEventArgs> ItemAdded;
        private void FireItemAddedEvent(ImageItem item)
        {
            if (ItemAdded != null)
            {
                ItemAdded(this, new ItemCollectionEventArgs { Item = item });
            }
        }
        public event EventHandler<ItemsCollectionEventArgs> ItemsAdded;
        private void FireItemsAddedEvent(List<ImageItem> items)
        {
            if (ItemsAdded != null)
            {
                ItemsAdded(this, new ItemsCollectionEventArgs { Items = items });
            }
        }
        public event EventHandler<ItemCollectionEventArgs> ItemRemoved;
        private void FireItemRemovedEvent(ImageItem item)
        {
            if (ItemRemoved != null)
            {
                ItemRemoved(this, new ItemCollectionEventArgs { Item = item });
            }
        }
        public event EventHandler<ItemsCollectionEventArgs> ItemsRemoved;
        private void FireItemsRemovedEvent(List<ImageItem> items)
        {
            if (ItemsRemoved != null)
            {
                ItemsRemoved(this, new ItemsCollectionEventArgs { Items = items });
            }
        }
        #endregion

        /// <summary>
        /// Stamps the owner and node before raising ItemAdded, so handlers see a fully attached
        /// item.
        /// </summary>
        public int Add(ImageItem item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }

            item.Owner = _owner;
            item.Node = AddLast(item);

            FireItemAddedEvent(item);
            AlertChanged();

            // The item sits at the tail, so its index is Count minus one; adding to a list of two
            // returns 2.
            return this.Count - 1;
        }

        public void AddRange(ItemCollection collection)
        {
            if (collection == null)
            {
                throw new ArgumentNullException("collection");
            }

            foreach (var item in collection)
            {
                item.Owner = _owner;
                item.Node = AddLast(item);
            }

            // Handlers get a List copy of the source items, taken after all of them have been
            // appended.
            FireItemsAddedEvent(collection.ToList());
            AlertChanged();
        }

        public void Clear()
        {
            // The copy must be taken before base.Clear empties the list, or handlers would receive
            // no items.
            var items = this.ToList(); // ToList: Copy 
            base.Clear();
            FireItemsRemovedEvent(items);
            AlertChanged();
        }
        public void RemoveRange(List<ImageItem> items)
        {
            foreach (var item in items)
            {
                // Unlinks by the node stored at add time; LinkedList throws
                // InvalidOperationException if that node belongs to another list.
                base.Remove(item.Node);
            }

            FireItemsRemovedEvent(items);

            AlertChanged();
        }

        public void Remove(ImageItem value)
        {
            // Items not in the list are ignored silently, with no event and no repaint.
            if(this.Contains(value))
            {
                base.Remove(value);
                FireItemRemovedEvent(value);
                AlertChanged();
            }
        }
        /// <summary>
        /// A null owner skips the repaint, so the collection still works without a strip.
        /// </summary>
        private void AlertChanged()
        {
            if (_owner != null)
            {
                _owner.Invalidate();
            }
        }
    }
}
