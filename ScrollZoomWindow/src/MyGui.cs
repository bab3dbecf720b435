/*
 * Keeps the global list of gadgets and the renderer they draw with. Reset must run before Render,
 * because it stores the renderer that Render and every paint use. It also resets each gadget and,
 * recursively, its children. Render draws only top-level gadgets, each at its Location, and
 * recurses into their children.
 */
using System.Collections.Generic;
using Rendering;
using System.Drawing;
using System.Windows.Forms;

namespace ScrollZoomWindow
{
    public static class MyGui
    {
        public static List<MyGadget> Gadgets
        {
            get;
            private set;
        }

        public static IRenderer Renderer
        {
            get;
            private set;
        }

        static MyGui()
        {
            Gadgets = new List<MyGadget>();
        }

        public static void Reset(IRenderer r)
        {
            Renderer = r;
            foreach (var gadget in Gadgets)
            {
                // Children are also in Gadgets, so each child is reset once on its own and again
                // through its parent.
                ResetGadget(gadget);
            }
        }

        public static void Render()
        {
            Renderer.Scaling = new SizeF(1, 1);
            Renderer.Rotation = 0;
            foreach (var gadget in Gadgets)
            {
                // Child gadgets sit in both Gadgets and a parent's Controls; they are drawn only
                // with their parent, offset by its location.
                if (Gadgets.Exists(parent => parent.Controls.Contains(gadget)))
                    continue;
                RenderGadget(gadget, gadget.Location);
            }
        }

        private static void ResetGadget(MyGadget g)
        {
            g.Reset(Renderer);
            if (g.Controls.Count > 0)
            {
                foreach (var g2 in g.Controls)
                {
                    ResetGadget(g2);
                }
            }
        }

        private static void RenderGadget(MyGadget g, Point loc)
        {
            // An invisible gadget hides its whole subtree, because its children are reached only
            // from here.
            if (!g.Visible) return;
            Renderer.Origin = loc;
            g.OnPaint(Renderer);
            if (g.Controls.Count > 0)
            {
                foreach (var g2 in g.Controls)
                {
                    // Child offsets accumulate: a child at (10, 5) under a parent at (100, 50) is
                    // drawn with origin (110, 55).
                    RenderGadget(g2, new Point(loc.X + g2.Location.X, loc.Y + g2.Location.Y));
                }
            }
        }

        public static void OnMouseOver(object sender, MouseEventArgs e)
        {
        }

        public static void OnMouseDown(object sender, MouseEventArgs e)
        {
        }

        public static void OnMouseClick(object sender, MouseEventArgs e)
        {
        }
       
    }
}
