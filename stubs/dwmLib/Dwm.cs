// Stand-in for dwmLib, the wrapper of Windows desktop composition (DWM glass frames).
// This host has no desktop composition: glass is reported as not available, and the margins a
// form asks for are only kept, so callers take their opaque look.
using System.Collections.Generic;
using System.Windows.Forms;

namespace dwmLib
{
    /// <summary>
    /// Entry point to desktop composition.
    /// </summary>
    public static class Dwm
    {
        private static readonly GlassForms _glass = new GlassForms();

        /// <summary>
        /// Gets whether desktop composition exists on this host: never here.
        /// </summary>
        public static bool DwmAvailable
        {
            get { return false; }
        }

        /// <summary>
        /// Gets the glass settings of each form.
        /// </summary>
        public static GlassForms Glass
        {
            get { return _glass; }
        }
    }

    /// <summary>
    /// The glass settings of the forms, one per form.
    /// </summary>
    public class GlassForms
    {
        private readonly Dictionary<Form, GlassForm> _forms = new Dictionary<Form, GlassForm>();

        /// <summary>
        /// Gets the glass settings of a form.
        /// </summary>
        public GlassForm this[Form form]
        {
            get
            {
                GlassForm glass;
                if (!_forms.TryGetValue(form, out glass))
                {
                    glass = new GlassForm();
                    _forms[form] = glass;
                }
                return glass;
            }
        }
    }

    /// <summary>
    /// The glass frame of one form.
    /// </summary>
    public class GlassForm
    {
        /// <summary>
        /// Gets whether glass is drawn for the form: only where composition exists.
        /// </summary>
        public bool Enabled
        {
            get { return Dwm.DwmAvailable; }
        }

        /// <summary>
        /// Gets or sets how far the glass reaches into the form from each side.
        /// </summary>
        public DwmMargins Margins { get; set; }

        /// <summary>
        /// Removes the glass extension from the form.
        /// </summary>
        public void Restore()
        {
            Margins = new DwmMargins();
        }
    }

    /// <summary>
    /// How far glass reaches into a form from each side, in pixels.
    /// </summary>
    public struct DwmMargins
    {
        public int LeftWidth;
        public int RightWidth;
        public int TopHeight;
        public int BottomHeight;

        /// <summary>
        /// Glass over the whole window.
        /// </summary>
        public static readonly DwmMargins EntireWindow = new DwmMargins { LeftWidth = -1, RightWidth = -1, TopHeight = -1, BottomHeight = -1 };
    }
}
