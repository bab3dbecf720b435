/*
 * Event arguments that carry either one ImageItem or a list of them for item collection events.
 */
using System;
using System.Collections.Generic;

namespace VerticalImageStrip2
{
    public class ItemCollectionEventArgs : EventArgs
    {
        public ImageItem Item { get; internal set; }
    }
    public class ItemsCollectionEventArgs : EventArgs
    {
        public List<ImageItem> Items { get; internal set; }
    }
}
