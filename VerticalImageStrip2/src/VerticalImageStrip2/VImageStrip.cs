/*
 * Wraps a WinForms list view in a user control that shows ImageItem objects as large icons in a
 * vertical strip. The ItemCollection raises add and remove events, and the handlers here mirror
 * them into list view rows and image list entries keyed by file name. A dictionary from ImageItem
 * to row makes batch removal a direct lookup. Mouse, label edit and activation events of the inner
 * list view become the control's own events, and most changes also raise ImageStripUpdated. The
 * list view's position is recomputed from the item count after adds, removals, icon updates and
 * resizes.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using OSIcon;

namespace VerticalImageStrip2
{
    /// <summary>
    /// 图片列表
    /// </summary>
    public partial class VImageStrip : UserControl
    {
        #region Win32

        /// <summary>
        /// Applying the "explorer" theme gives the list view the Explorer visual style for hover
        /// and selection.
        /// </summary>
        [DllImport("uxtheme.dll", CharSet = CharSet.Unicode)]
        private static extern int SetWindowTheme(IntPtr hWnd, string appName, string partList);

        [DllImport("User32.dll", EntryPoint = "SendMessage")]
        private static extern int SendMessage(IntPtr Handle, int wMsg, int wParam, int lParam);

        /// <summary>
        /// This overload differs only in taking lParam as a pointer.
        /// </summary>
        [DllImport("User32.dll", EntryPoint = "SendMessage")]
        private static extern int SendMessage(IntPtr Handle, int wMsg, int wParam, IntPtr lParam);

        const int LVM_FIRST = 0x1000;
        const int LVM_SETICONSPACING = LVM_FIRST + 53;
        const int LVM_SETCOLUMNWIDTH = LVM_FIRST + 30;
        const int LVSCW_AUTOSIZE_USEHEADER = -2;
        const int LVSCW_AUTOSIZE = -1;
        const int LVM_SETITEMPOSITION = LVM_FIRST + 15;
        const int LVM_SETWORKAREAS = LVM_FIRST + 65;
        const int LVM_SETEXTENDEDLISTVIEWSTYLE = LVM_FIRST + 54;
        const int LVS_EX_TRANSPARENTSHADOWTEXT = 0x800000;
        const int LVS_EX_TRANSPARENTBKGND = 0x400000;

        /// <summary>
        /// The icon spacing message packs x into the high word and y into the low word. For 128 and
        /// 105 that is 128 * 65536 + 105 = 8388713. Refresh repaints the control with the new
        /// spacing.
        /// </summary>
        private static void SetListViewSpacing(ListView lst, int x, int y)
        {
            SendMessage(lst.Handle, LVM_SETICONSPACING, 0, (x * 65536) + y);
            lst.Refresh();
        }

        #endregion Win32

        /// <summary>
        /// 默认的temp路径
        /// </summary>
        public string TempPath { get; set; }

        /// <summary>
        /// Is vImageStrip renamming.
        /// </summary>
        public bool IsRenaming { get;internal set; }

        /// <summary>
        /// The font is set before InitializeComponent so the font-based auto-scaling works from it.
        /// Reading listView1.Handle for SetWindowTheme creates the native window, so the theme and
        /// spacing messages reach a live control. The same image list serves both views, so item
        /// image keys resolve in either.
        /// </summary>
        public VImageStrip()
        {
            _items = new ItemCollection(this);
            _items.ItemAdded += new EventHandler<ItemCollectionEventArgs>(ItemCollection_ItemAdded);
            _items.ItemRemoved += new EventHandler<ItemCollectionEventArgs>(ItemCollection_ItemRemoved);
            _items.ItemsRemoved += new EventHandler<ItemsCollectionEventArgs>(_items_ItemsRemoved);
            this.Font = SystemFonts.IconTitleFont;
            InitializeComponent();
            SetWindowTheme(this.listView1.Handle, "explorer", null);
            SetListViewSpacing(this.listView1, 128, 105);
            this.listView1.LargeImageList = this.imageList1;
            this.listView1.SmallImageList = this.imageList1;
            // IsRenaming is true from here until AfterLabelEdit, including edits that are
            // cancelled.
            this.listView1.BeforeLabelEdit += (s, e) => IsRenaming = true;
            this.SizeChanged += new EventHandler(VImageStrip_SizeChanged);
        }

        #region Public Events

        public event EventHandler ImageStripUpdated;

        public class VImageStripEventArgs : System.EventArgs
        {
            public ImageItem Item { get; set; }
        }

        /// <summary>
        /// The setters are internal, so only this assembly fills these arguments.
        /// </summary>
        public class ItemNameChangedEventArgs : System.EventArgs
        {
            public ImageItem Item
            {
                get;
                internal set;
            }

            public string NewName
            {
                get;
                internal set;
            }

            public string OldName
            {
                get;
                internal set;
            }
        }

        public event EventHandler<VImageStripEventArgs> ItemDoubleClicked;

        public event EventHandler<VImageStripEventArgs> ItemDragged;

        public event EventHandler<ItemNameChangedEventArgs> ItemNameChanged;

        public event EventHandler<MouseEventArgs> ImageStripClicked;

        #endregion Public Events
        #region Helper Methods

        /// <summary>
        /// ImageStripUpdated carries empty arguments, so subscribers must read the control's state
        /// themselves.
        /// </summary>
        private void FireUpdateEvent()
        {
            if (ImageStripUpdated != null)
            {
                ImageStripUpdated(this, new EventArgs());
            }
        }

        #endregion Helper Methods

        #region Selection

        public List<int> SelectedIndices
        {
            get
            {
                return this.listView1.SelectedIndices.OfType<int>().ToList();
            }
        }

        /// <summary>
        /// Unlike ClearSelected, this does not raise ImageStripUpdated.
        /// </summary>
        public void SelectAll()
        {
            foreach (var i in this.listView1.Items)
            {
                (i as ListViewItem).Selected = true;
            }
        }

        /// <summary>
        /// The getter returns the first selected index, or -1 when nothing is selected.
        /// </summary>
        public int SelectedIndex
        {
            get
            {
                if (this.listView1.SelectedIndices.Count > 0)
                {
                    return this.listView1.SelectedIndices[0];
                }
                else
                {
                    return -1;
                }
            }

            // Setting adds to the selection without clearing it. Negative, out-of-range and
            // already selected indices are ignored, and ImageStripUpdated fires only when an index
            // is actually added.
            set
            {
                if (value >= 0 && this._items.Count > value && !this.listView1.SelectedIndices.Contains(value))
                {
                    this.listView1.SelectedIndices.Add(value);
                    FireUpdateEvent();
                }
            }
        }

        public ImageItem SelectedItem
        {
            get
            {
                if (this.listView1.SelectedItems.Count > 0)
                {
                    return this.listView1.SelectedItems[0].Tag as ImageItem;
                }
                else
                {
                    return null;
                }
            }
        }

        public ListView ListView
        {
            get
            {
                return this.listView1;
            }
        }

        /// <summary>
        /// 多选
        /// </summary>
        public List<ImageItem> SelectedItems
        {
            get
            {
                return this.listView1.SelectedItems.OfType<ListViewItem>().Select(item => item.Tag as ImageItem).ToList();
            }
        }

        public void ClearSelected()
        {
            this.listView1.SelectedItems.Clear();
            FireUpdateEvent();
        }

        #endregion Selection

        #region Item Collection

        private ItemCollection _items;

        public ItemCollection Items
        {
            get
            {
                return this._items;
            }
        }

        /// <summary>
        /// The given list is passed to RemoveRange and then added item by item. Each Add goes
        /// through ItemAdded, which clears the selection and scrolls to the end.
        /// </summary>
        public void OverrideItems(List<ImageItem> items)
        {
            this._items.RemoveRange(items);
            foreach (var img in items)
            {
                this._items.Add(img);
            }
            UpdateScrollbar();
        }

        #endregion Item Collection

        /// <summary>
        /// 根据当前项目数量决定是否显示滚动条
        /// </summary>
        public void UpdateScrollbar()
        {
            // Each item counts as 128 pixels of height. With a height of 454, three items give 384
            // and keep the 12-pixel left offset. Four items give 512, which is at least 454, so
            // the list moves to x = 4 and gets 8 pixels more width.
            if (_items.Count * 128 >= this.Size.Height)
            {
                this.listView1.Location = new System.Drawing.Point(4, 0);
                this.listView1.Size = new System.Drawing.Size(this.Size.Width - 4, this.Size.Height);
                    return;
            }
            this.listView1.Location = new System.Drawing.Point(12, 0);
            this.listView1.Size = new System.Drawing.Size(this.Size.Width - 12, this.Size.Height);

        }

        /// <summary>
        /// BeginUpdate and EndUpdate stop the list view repainting midway. Because Dictionary.Add
        /// throws on a repeated key, each ImageItem may be added only once.
        /// </summary>
        private void AddListViewItem(ImageItem item)
        {

            this.listView1.BeginUpdate();
            // The image is stored under the item's file name, which no other item shares, and the
            // list view item points to it by that same key.
            this.imageList1.Images.Add(item.Filename, item.Icon);
            var lsviewitem = new ListViewItem(item.Name, item.Filename);
            lsviewitem.Tag = item;
            this.listView1.Items.Add(lsviewitem);
            this._listViewItemDict.Add(item, lsviewitem);
            this.listView1.EndUpdate();
            UpdateScrollbar();
        }

        private void RemoveListViewItem(ImageItem item)
        {
            this.listView1.BeginUpdate();
            // Rows are matched by reference to their Tag in a linear scan. If no row matches,
            // nothing is removed, but the layout is still recomputed.
            var lsviewitem = this.listView1.Items.OfType<ListViewItem>().FirstOrDefault(i => i.Tag == item);
            if (lsviewitem != null)
            {
                this.imageList1.Images.RemoveByKey(lsviewitem.ImageKey);
                this.listView1.Items.Remove(lsviewitem);
                this._listViewItemDict.Remove(item);
            }
            this.listView1.EndUpdate();
            UpdateScrollbar();
        }

        /// <summary>
        /// 缓存item与listviewitem的索引关系
        /// </summary>
        private Dictionary<ImageItem, ListViewItem> _listViewItemDict = new Dictionary<ImageItem, ListViewItem>();

        #region ItemCollection Event Handlers

        /// <summary>
        /// The new row is appended last, so EnsureVisible on the last index scrolls it into view.
        /// </summary>
        private void ItemCollection_ItemAdded(object sender, ItemCollectionEventArgs e)
        {
            AddListViewItem(e.Item);
            this.listView1.SelectedItems.Clear();
            this.listView1.EnsureVisible(this.listView1.Items.Count - 1);
            FireUpdateEvent();
        }

        private void ItemCollection_ItemRemoved(object sender, ItemCollectionEventArgs e)
        {
            RemoveListViewItem(e.Item);
            this.listView1.SelectedItems.Clear();
            FireUpdateEvent();
        }

        /// <summary>
        /// Rows are found through the dictionary rather than by scanning, and items with no entry
        /// are skipped. The selection is cleared and the update event raised before EndUpdate, so
        /// the list view repaints once.
        /// </summary>
        private void _items_ItemsRemoved(object sender, ItemsCollectionEventArgs e)
        {
            this.listView1.BeginUpdate();
            int count = e.Items.Count;
            for (var i = count - 1; i >= 0; i--)
            {
                var item = e.Items[i];

                if (this._listViewItemDict.ContainsKey(item))
                {
                    var lsviewitem = this._listViewItemDict[item];

                    this.imageList1.Images.RemoveByKey(lsviewitem.ImageKey);
                    this.listView1.Items.Remove(lsviewitem);
                    this._listViewItemDict.Remove(item);
                }
            }
            this.listView1.SelectedItems.Clear();
            FireUpdateEvent();
            this.listView1.EndUpdate();
            UpdateScrollbar();
        }

        #endregion ItemCollection Event Handlers

        #region Events

        /// <summary>
        /// The layout must be recomputed first, because the offset depends on the new height.
        /// </summary>
        private void VImageStrip_SizeChanged(object sender, EventArgs e)
        {
            UpdateScrollbar();
            FireUpdateEvent();
        }

        /// <summary>
        /// The flag is cleared before the null check, so a cancelled edit also ends renaming. A
        /// null Label means the text was left unchanged. Nothing here changes item.Name, so OldName
        /// is the name before the edit.
        /// </summary>
        private void listView1_AfterLabelEdit(object sender, LabelEditEventArgs e)
        {
            IsRenaming = false;
            if (e.Label == null)
            {
                return;
            }
            var item = this.listView1.Items[e.Item].Tag as ImageItem;
            if (ItemNameChanged != null)
            {
                ItemNameChanged(this, new ItemNameChangedEventArgs { NewName = e.Label, OldName = item.Name, Item = item });
            }
        }

        /// <summary>
        /// Items not shown in the list are ignored, but the layout is still recomputed.
        /// </summary>
        public void UpdateIcon(ImageItem item)
        {
            this.listView1.BeginUpdate();
            var lsviewitem = this.listView1.Items.OfType<ListViewItem>().FirstOrDefault(i => i.Tag == item);
            if (lsviewitem != null)
            {
                // The old image is removed by the key the list view item currently uses. It is
                // then re-added under the item's present file name, so the key and label follow a
                // rename.
                this.imageList1.Images.RemoveByKey(lsviewitem.ImageKey);
                this.imageList1.Images.Add(item.Filename, item.Icon);
                lsviewitem.ImageKey = item.Filename;
                lsviewitem.Text = item.Name;
            }

            this.listView1.EndUpdate();

            UpdateScrollbar();
        }

        /// <summary>
        /// This is true from a left press with a selection until the next mouse up. While it is
        /// true, mouse moves report drags.
        /// </summary>
        private bool _itemDragStart;

        /// <summary>
        /// This pairs each MouseDown with one ImageStripClicked on the following MouseUp.
        /// </summary>
        private bool down;

        /// <summary>
        /// only for internal drag
        /// </summary>
        private void listView1_MouseMove(object sender, MouseEventArgs e)
        {
            // Moves with no button pressed raise no events. Any move with a button held raises
            // ImageStripUpdated, even when no drag was flagged.
            if (e.Button == MouseButtons.None)
            {
                return;
            }
            if (_itemDragStart)
            {
                if (ItemDragged != null)
                {
                    ItemDragged(this, new VImageStripEventArgs() { Item = null }); //要拖出的Item其实已经在DragStart的时候就传出去了。这里Item是用来把拖动目标告诉外部终点
                }
            }
            FireUpdateEvent();
        }

        private void listView1_MouseDown(object sender, MouseEventArgs e)
        {
            down = true;
            
            // A drag is flagged only for a left press while something is already selected, and
            // only until the button is released.
            if (e.Button == MouseButtons.Left && this.listView1.SelectedItems.Count > 0)
            {
                _itemDragStart = true;
            }
        }

        /// <summary>
        /// The drag flag is cleared on every release, so the next move with a button held reports a
        /// drag only after a new qualifying press.
        /// </summary>
        private void listView1_MouseUp(object sender, MouseEventArgs e)
        {
            _itemDragStart = false;
            if (down)
            {
                down = false;
                if(ImageStripClicked!=null)
                    ImageStripClicked(this, e);
            }
        }

        /// <summary>
        /// ItemActivate passes only the first selected item, even when several are selected.
        /// </summary>
        private void listView1_ItemActivate(object sender, EventArgs e)
        {

            if (this.listView1.SelectedItems.Count > 0 && ItemDoubleClicked != null)
            {
                ItemDoubleClicked(this, new VImageStripEventArgs() { Item = this.listView1.SelectedItems[0].Tag as ImageItem });
            }
        }

        #endregion Events

    }

    /// <summary>
    /// This subclass adds nothing to ListView. The designer creates listView1 as this type.
    /// </summary>
    class ListViewEx : ListView
    {
    }
}
