using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using VerticalImageStrip2;
using Xunit;

namespace Scan2Docx.Tests
{
    public class PageStripTests
    {
        /// <summary>
        /// A shown form with the page strip, and a temp folder for the page files.
        /// </summary>
        private sealed class StripForm : IDisposable
        {
            public readonly Form Form = new Form { StartPosition = FormStartPosition.Manual, Location = Point.Empty, ClientSize = new Size(171, 600) };
            public readonly VImageStrip Strip = new VImageStrip { Dock = DockStyle.Fill };
            /// <summary>
            /// The Guid gives each form its own folder. Dispose deletes it with the page files in
            /// it.
            /// </summary>
            private readonly string _dir = Path.Combine(Path.GetTempPath(), "pagestrip-" + Guid.NewGuid());

            public StripForm()
            {
                Directory.CreateDirectory(_dir);
                Form.Controls.Add(Strip);
                Form.Show();
            }

            /// <summary>
            /// Adds one page per file name as the program's import does: the items are made on a
            /// worker thread and added through the form's Invoke. JPEG files get a picture; other
            /// files stay empty.
            /// </summary>
            public ImageItem[] Add(params string[] names)
            {
                ImageItem[] items = new ImageItem[names.Length];
                // The page files and items are made off the UI thread, and only the add to the
                // strip is marshalled through Invoke.
                Thread worker = new Thread(() =>
                {
                    for (int i = 0; i < names.Length; i++)
                    {
                        string path = Path.Combine(_dir, names[i]);
                        if (path.EndsWith(".jpg"))
                        {
                            using (Bitmap page = new Bitmap(400, 200))
                            {
                                page.Save(path, ImageFormat.Jpeg);
                            }
                        }
                        items[i] = new ImageItem(Form, path);
                        // This is a local copy, so the lambda does not read items[i] through the
                        // loop variable.
                        ImageItem item = items[i];
                        Form.Invoke((MethodInvoker)(() => Strip.Items.Add(item)));
                    }
                });
                worker.Start();
                // Form.Invoke waits for the UI thread, so a plain Join here would never return.
                // Pumping the loop every 10 ms lets each add run.
                while (!worker.Join(10))
                {
                    Application.DoEvents();
                }
                return items;
            }

            /// <summary>
            /// The labels are read from the list view's rows, so the tests check what is shown
            /// rather than the item list.
            /// </summary>
            public string[] Labels => Strip.ListView.Items.Cast<ListViewItem>().Select(i => i.Text).ToArray();

            public void Dispose()
            {
                Form.Dispose();
                Directory.Delete(_dir, true);
            }
        }

        [Fact]
        public void PicturesFromAWorkerThreadShowAsThumbnailsWithNames()
        {
            using (StripForm f = new StripForm())
            {
                ImageItem[] items = f.Add("Page 001.jpg", "Page 002.jpg");

                Assert.Equal(new[] { "Page 001", "Page 002" }, f.Labels);
                // The items keep the order in which they were added.
                Assert.Equal(items, f.Strip.Items);
                // 400x200 is scaled to 100x50 and centred on the 100x105 thumbnail.
                Bitmap thumb = (Bitmap)items[0].Icon;
                Assert.Equal(new Size(100, 105), thumb.Size);
                // A new bitmap is transparent black, and as a JPEG it turns opaque black. The
                // 100x50 picture spans rows 27 to 77 of the 105, so row 55 is inside it and row 10
                // stays transparent.
                Assert.Equal(Color.Black.ToArgb(), thumb.GetPixel(50, 55).ToArgb());
                Assert.Equal(0, thumb.GetPixel(50, 10).A);
            }
        }

        [Fact]
        public void DocumentsShowAsPagesWithAFileIcon()
        {
            using (StripForm f = new StripForm())
            {
                // An empty picture file cannot be read and gets the file icon too.
                ImageItem[] items = f.Add("Report.pdf", "Letter.docx", "Broken.png");

                Assert.Equal(new[] { "Report", "Letter", "Broken" }, f.Labels);
                Assert.Equal(".docx", items[1].Extension);
                // The file icon is 60 pixels wide; the grey placeholder after a failure is 256.
                Assert.All(items, i => Assert.Equal(new Size(60, 60), i.Icon.Size));
            }
        }

        [Fact]
        public void SelectionAgreesWithSelectedItems()
        {
            using (StripForm f = new StripForm())
            {
                ImageItem[] items = f.Add("a.pdf", "b.pdf", "c.pdf");

                // Setting SelectedIndex adds to the selection instead of replacing it.
                // SelectedItems then come in list order, not in the order they were picked.
                f.Strip.SelectedIndex = 2;
                f.Strip.SelectedIndex = 0;
                Assert.Equal(new[] { items[0], items[2] }, f.Strip.SelectedItems);
                Assert.Equal(0, f.Strip.SelectedIndex);
                Assert.Same(items[0], f.Strip.SelectedItem);

                f.Strip.SelectAll();
                Assert.Equal(items, f.Strip.SelectedItems);
                Assert.Equal(new[] { 0, 1, 2 }, f.Strip.SelectedIndices);
            }
        }

        [Fact]
        public void RemovingTheSelectionEmptiesListAndItems()
        {
            using (StripForm f = new StripForm())
            {
                ImageItem[] items = f.Add("a.pdf", "b.pdf", "c.pdf");

                f.Strip.SelectedIndex = 0;
                f.Strip.SelectedIndex = 2;
                // Both the items and the list view rows must go, and nothing may stay selected.
                f.Strip.Items.RemoveRange(f.Strip.SelectedItems);

                Assert.Equal(new[] { items[1] }, f.Strip.Items);
                Assert.Equal(new[] { "b" }, f.Labels);
                Assert.Empty(f.Strip.SelectedItems);
            }
        }

        [Fact]
        public void ClearEmptiesItemsBeforeReportingTheRemovedPages()
        {
            using (StripForm f = new StripForm())
            {
                ImageItem[] items = f.Add("a.pdf", "b.pdf");
                // It starts at -1 so the first assertion fails if ItemsRemoved is never raised.
                int countSeen = -1;
                f.Strip.Items.ItemsRemoved += (s, e) =>
                {
                    // Read inside the handler: this proves the list is already empty when the
                    // event is raised.
                    countSeen = f.Strip.Items.Count;
                    Assert.Equal(items, e.Items);
                };

                f.Strip.Items.Clear();

                Assert.Equal(0, countSeen);
                Assert.Empty(f.Strip.Items);
                Assert.Empty(f.Labels);
            }
        }

        [Fact]
        public void OverrideItemsShowsTheNewOrder()
        {
            using (StripForm f = new StripForm())
            {
                ImageItem[] items = f.Add("a.pdf", "b.pdf", "c.pdf");

                ImageItem[] reversed = { items[2], items[1], items[0] };
                // OverrideItems replaces the whole list, and the rows must follow the new order.
                f.Strip.OverrideItems(reversed.ToList());

                Assert.Equal(reversed, f.Strip.Items);
                Assert.Equal(new[] { "c", "b", "a" }, f.Labels);
            }
        }

        [Fact]
        public void DragIsReportedOnlyWhileTheLeftButtonIsHeldAfterAPressOnASelection()
        {
            using (StripForm f = new StripForm())
            {
                f.Add("a.pdf");
                int drags = 0;
                f.Strip.ItemDragged += (s, e) => drags++;
                // The list view's protected mouse handlers are called directly, as the window
                // would call them.
                Action<string, MouseButtons> mouse = (name, button) => typeof(Control).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(f.Strip.ListView, new object[] { new MouseEventArgs(button, 1, 20, 20, 0) });

                // A left press and move on a selected item gives one drag. A right press after the
                // selection is cleared gives none.
                f.Strip.SelectedIndex = 0;
                mouse("OnMouseDown", MouseButtons.Left);
                mouse("OnMouseMove", MouseButtons.Left);
                mouse("OnMouseUp", MouseButtons.Left);
                f.Strip.ClearSelected();
                mouse("OnMouseDown", MouseButtons.Right);
                mouse("OnMouseMove", MouseButtons.Right);

                Assert.Equal(1, drags);
            }
        }

        /// <summary>
        /// Types text into the label edit box that Mono's list view shows while a name is edited
        /// (a child of one of its inner controls), then presses key there.
        /// </summary>
        private static void PressInEditBox(StripForm f, Keys key, string text)
        {
            // The edit box is found through any private field of ListView that holds a control.
            // Single fails if renaming opened no box or more than one.
            TextBox box = typeof(ListView).GetFields(BindingFlags.NonPublic | BindingFlags.Instance)
                .Select(fi => fi.GetValue(f.Strip.ListView) as Control).Where(c => c != null)
                .SelectMany(c => c.Controls.OfType<TextBox>()).Single();
            box.Text = text;
            typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(box, new object[] { new KeyEventArgs(key) });
        }

        [Fact]
        public void CancelledLabelEditEndsRenamingWithoutANameChange()
        {
            using (StripForm f = new StripForm())
            {
                f.Add("a.pdf");
                bool changed = false;
                f.Strip.ItemNameChanged += (s, e) => changed = true;

                f.Strip.SelectedIndex = 0;
                // Rename opens the label editor for the selected page.
                f.Strip.SelectedItem.Rename();
                PressInEditBox(f, Keys.Escape, "Cover");

                // Escape drops the typed text "Cover": the label stays "a" and no change is
                // reported.
                Assert.False(f.Strip.IsRenaming);
                Assert.False(changed);
                Assert.Equal(new[] { "a" }, f.Labels);
            }
        }
    }
}
