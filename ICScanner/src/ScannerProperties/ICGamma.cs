/*
 * Provides a gamma step as a switchable frame filter. The constructor adds a nested Filter to the
 * FrameFilterContainer stored in the imaging control's Tag, or marks the property invalid when no
 * container is there. Enabled is copied to both the property and the filter, and ShowDialog opens
 * the filter's dialog. The filter's Transform hands the source and destination frame buffers to a
 * native GammaFilter function.
 */
using System.Windows.Forms;
using TIS.Imaging;
using Util;
using System.Runtime.InteropServices;

using IScanner;

namespace ICScanner.ScannerProperties
{
    class ICGamma : ICPropertyBase, IFilterProperty
    {

        #region Implementation of FrameFilter Transform and Initializing
        private class Filter : IFilter
        {
          
            /// <summary>
            /// Native entry point in AutoWB.dll called with the Cdecl convention; it writes into
            /// dest from src.
            /// </summary>
            [DllImport("AutoWB.dll", CallingConvention=CallingConvention.Cdecl)]
            unsafe static extern void GammaFilter(void *dest, void *src, int width, int height, int stride, int value);

            private bool _enabled;

            #region Implementation of IFrameFilter

            public FrameFilter Parent
            {
                get;
                set;
            }

            public unsafe void Transform(TIS.Imaging.IFrame src, TIS.Imaging.IFrame dest)
            {
                byte* pIn = src.Ptr;
                byte* pOut = dest.Ptr;

               // The stride passed is width times four, so frames are treated as four bytes per
               // pixel with no row padding, and the last argument is always 0.
               GammaFilter(pOut, pIn, src.FrameType.Width, src.FrameType.Height, src.FrameType.Width * 4, 0);
            }

            #endregion

            public bool Enabled
            {
                get
                {
                    return _enabled;
                }
                set
                {
                    _enabled = value;
                }
            }

            /// <summary>
            /// Created on the first ShowDialog call and reused on later calls.
            /// </summary>
            public Form _dialog;
            
            public void ShowDialog()
            {
               // The first call creates an empty form and shows it modally, blocking until it
               // closes. Later calls show the existing form modelessly if it is created but
               // hidden, and otherwise just focus it.
               if (_dialog == null)
                {
                    _dialog = new Form();
                    _dialog.ShowDialog();
                }
                else if (_dialog.Created && !_dialog.Visible)
                {
                    _dialog.Show();
                }
                else
                {
                    _dialog.Focus();
                }
            }

        }
        #endregion

        /// <summary>
        /// The property's Enabled flag, passed on to the filter's own Enabled flag.
        /// </summary>
        private bool _enabled;

        Filter _filter = new Filter();

        public ICGamma (IScanner.IScanner scanner, ICImagingControl ic, PropertyID id):
            base(scanner, id, PropertyType.FilterProperty)
		{
            FrameFilterContainer filterContainer;

            // The container is expected in the control's Tag; without it the filter is never
            // attached to any frame pipeline.
            filterContainer = ic.Tag as FrameFilterContainer;
            if (filterContainer != null)
            {
                filterContainer.AddFilter(_filter);
            }
            else
            {
                IsValid = false;
            }
        }

        public override void Update()
        {
        }

        public override bool Available
        {
            get
            {
                // _filter is set when the object is built and never replaced, so this is true even
                // when IsValid is false.
                return (_filter != null);
            }
        }

        public override bool ReadOnly
        {
            get
            {
                return false;
            }
        }

        public override void Reset()
        {
            // Turns the gamma step off on both the property and the filter.
            this.Enabled = false;
        }

        #region IFilterProperty Members

        public void ShowDialog()
        {
            _filter.ShowDialog();
        }

        public bool Enabled
        {
            get
            {
                return _enabled;
            }
            set
            {
                _enabled = value;
                _filter.Enabled = value;
            }
        }

        #endregion
    }
}
