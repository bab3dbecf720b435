/*
 * Tests the glass bar's item hit testing and layout. A subclass puts the cursor on an item's
 * centre and calls the protected mouse handlers directly, and an ItemClicked handler records which
 * items answer. A second test draws an empty bar and a one-item bar to a bitmap and checks where
 * the item is placed.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using dwmGlassBar;
using Xunit;

namespace Scan2Docx.Tests
{
    public class GlassBarTests
    {
        /// <summary>
        /// Hands mouse presses to the bar's own mouse handling, with the cursor on the item.
        /// </summary>
        private class MouseBar : glassBar
        {
            public MouseBar(Form parent) : base(parent)
            {
            }

            public void ClickItem(glassBarItem item)
            {
                // The real cursor and the event args both point at the item's centre, so the press
                // lands on the item whichever of the two the bar reads.
                Rectangle r = item.ClientRectangle;
                Point p = new Point(r.X + r.Width / 2, r.Y + r.Height / 2);
                Cursor.Position = PointToScreen(p);
                MouseEventArgs e = new MouseEventArgs(MouseButtons.Left, 1, p.X, p.Y, 0);
                OnMouseDown(e);
                OnMouseUp(e);
            }
        }

        [Fact]
        public void ClickRaisesItemClickedForShownEnabledItemsOnly()
        {
            // The form sits at the screen origin with a fixed client size, so the screen points
            // that ClickItem computes fall on the form.
            using (Form form = new Form { StartPosition = FormStartPosition.Manual, Location = Point.Empty, ClientSize = new Size(784, 520) })
            {
                MouseBar bar = new MouseBar(form);
                glassBarItem enabled = new glassBarItem();
                glassBarItem separator = new glassBarItem { IsSeparator = true };
                glassBarItem disabled = new glassBarItem { Enabled = false };
                glassBarItem hidden = new glassBarItem { Visible = false };
                bar.Items.Add(enabled);
                bar.Items.Add(hidden);
                bar.Items.Add(separator);
                bar.Items.Add(disabled);
                form.Controls.Add(bar);
                // Showing the form and refreshing the bar before any click gives the items their
                // rectangles before ClickItem reads them.
                form.Show();
                bar.Refresh();
                List<glassBarItem> clicked = new List<glassBarItem>();
                bar.ItemClicked += (s, e) => clicked.Add(e.Item);

                bar.ClickItem(enabled);
                bar.ClickItem(separator);
                bar.ClickItem(disabled);
                bar.ClickItem(hidden);
                // MainItem is not added to Items but still answers clicks; the expected list keeps
                // click order, with the enabled item first and the main item last.
                bar.ClickItem(bar.MainItem);

                Assert.Equal(new[] { enabled, bar.MainItem }, clicked);
            }
        }

        [Fact]
        public void BarWithNoItemOrOneItemPaints()
        {
            using (Form form = new Form { ClientSize = new Size(784, 520) })
            using (Bitmap target = new Bitmap(784, 87))
            {
                glassBar bar = new glassBar(form);
                form.Controls.Add(bar);
                // Painting with an empty Items list comes first, so this also checks that an empty
                // bar paints without throwing, since any exception fails the test.
                bar.DrawToBitmap(target, bar.ClientRectangle);
                glassBarItem item = new glassBarItem();
                bar.Items.Add(item);
                bar.DrawToBitmap(target, bar.ClientRectangle);

                // The one item is placed right of the main item.
                Assert.True(item.Location.X > bar.MainItem.ClientRectangle.Right);
            }
        }
    }
}
