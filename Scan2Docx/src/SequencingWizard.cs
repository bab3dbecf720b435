using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using VerticalImageStrip2;

namespace Scan2Docx
{
    /// <summary>
    /// Puts the pages in a new order; with "rename" checked, OK also renumbers their names (and
    /// temp files) in the new order. ImageItemList holds the result.
    /// </summary>
    public partial class SequencingWizard : Form
    {
        private string _tempPath;
        private string _newPageName;

        /// <summary>
        /// Lists the pages in their current order.
        /// </summary>
        /// <param name="items">The pages.</param>
        /// <param name="tempPath">The folder of the pages' files.</param>
        /// <param name="newPageName">The page word of new names, e.g. "Page".</param>
        /// <param name="owner">The main window.</param>
        public SequencingWizard(List<ImageItem> items, string tempPath, string newPageName, Control owner)
        {
            InitializeComponent();
            Icon = Properties.Resources.S2D_Icon;
            _tempPath = tempPath;
            _newPageName = newPageName;
            lstDocuments.Items.AddRange(items.ToArray());
            LocalizationManager.UpdateControlText(this);
        }

        /// <summary>
        /// The pages in the order the user gave them.
        /// </summary>
        public List<ImageItem> ImageItemList
        {
            get
            {
                List<ImageItem> list = new List<ImageItem>();
                foreach (ImageItem item in lstDocuments.Items)
                {
                    list.Add(item);
                }
                return list;
            }
        }

        private void Move_Click(object sender, EventArgs e)
        {
            int index = lstDocuments.SelectedIndex;
            int target = index + (sender == cmdUp ? -1 : 1);
            if (index < 0 || target < 0 || target >= lstDocuments.Items.Count)
            {
                return;
            }
            object item = lstDocuments.Items[index];
            lstDocuments.Items.RemoveAt(index);
            lstDocuments.Items.Insert(target, item);
            lstDocuments.SelectedIndex = target;
        }

        private void lstDocuments_SelectedIndexChanged(object sender, EventArgs e)
        {
            ImageItem item = lstDocuments.SelectedItem as ImageItem;
            picPreview.Image = item != null ? item.Icon : null;
        }

        private void cmdOK_Click(object sender, EventArgs e)
        {
            if (chkRename.Checked)
            {
                List<ImageItem> items = ImageItemList;
                // First to names of their own, so that no new name meets an old file.
                foreach (ImageItem item in items)
                {
                    MoveFile(item, Guid.NewGuid().ToString());
                }
                for (int i = 0; i < items.Count; i++)
                {
                    MoveFile(items[i], _newPageName + " " + (i + 1).ToString("000"));
                }
            }
            DialogResult = DialogResult.OK;
            Close();
        }

        private void MoveFile(ImageItem item, string name)
        {
            string filename = Path.Combine(_tempPath, name + item.Extension);
            File.Move(item.Filename, filename);
            item.Filename = filename;
            item.Name = name;
        }
    }
}
