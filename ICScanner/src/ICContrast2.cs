/*
 * A switch property driving a native contrast filter (contrastFilter2) in the frame filter
 * container. Each frame is passed with the current contrast Value and a frame rate. The frame rate
 * starts at 10 and is then refreshed whenever the scanner reports a Framerate property change.
 */
using IScanner;
using System;
using System.Runtime.InteropServices;
using TIS.Imaging;
using System.Windows.Forms;

namespace ICScanner
{
    class ICContrast2 : ICPropertyBase, ISwitchProperty
    {
        TIS.Imaging.ICImagingControl mIC;
        bool mDefault;
        bool mEnabled;
        private Filter _filter;

        public override void Reset()
        {
            Switch = mDefault;
        }

        public ICContrast2(IScanner.IScanner scanner, TIS.Imaging.ICImagingControl ic, PropertyID id)
            : base(scanner, id, PropertyType.SwitchProperty)
        {
            mIC = ic;
            // Reset therefore turns the filter off.
            mDefault = false;
            _filter = new Filter();
            var container = ic.Tag as FrameFilterContainer; container.AddFilter(_filter);
            _filter.Enabled = Switch;
            // Stays at 10 until a Framerate change event arrives.
            _filter.Fps = 10; // initial setting
            // The Framerate list value is a string, parsed with the current culture and truncated
            // toward zero: "29.97" becomes 29. The lambda keeps this filter referenced by the
            // scanner's event.
            scanner.OnPropertyChanged += (s, e) => { if (e.ID == PropertyID.Framerate) _filter.Fps = (int)Convert.ToSingle(((IListProperty)scanner.FindProperty(PropertyID.Framerate)).Value); };
        }

        public override bool Available
        {
            get { return true; }
        }

        public override bool ReadOnly
        {
            get { return false; }
        }

        public override void Update()
        {
        }

        /// <summary>
        /// Passed straight to the filter with no range check and no update event. It is read by the
        /// next Transform call.
        /// </summary>
        public int Value
        {
            get { return _filter.Value; }
            set
            {
                _filter.Value = value;
            }
        }

        #region ISwitchProperty Members

        public bool Switch
        {
            get
            {
                return mEnabled;
            }
            set
            {
                // Set before the event so that handlers read the new state.
                mEnabled = value;
                try
                {
                    if (_filter != null)
                        _filter.Enabled = mEnabled;
                    // If a handler of the update event throws, the switch and the filter are
                    // turned off and the handler's exception goes on.
                    RaisePropertyUpdate();
                }
                catch (Exception)
                {
                    mEnabled = false;
                    if (_filter != null)
                        _filter.Enabled = false;
                    // A bare throw keeps the handler's original exception and stack trace.
                    throw;
                }
            }
        }

        public bool Default
        {
            get { return mDefault; }
        }
        #endregion
        private class Filter : IFilter
        {
            [DllImport("AutoWB.dll", EntryPoint = "contrastFilter2", CallingConvention = CallingConvention.Cdecl)]
            static unsafe extern void ContrastFilter(void* dest, void* src, int width, int height, int stride, int value, int fps);

            public bool Enabled { get; set; }
            public int Value { get; set; }
            /// <summary>
            /// Value and Fps are read on every Transform call, so changes apply from the next
            /// frame.
            /// </summary>
            public int Fps { get; set; }

            public unsafe void Transform(IFrame src, IFrame dest)
            {
                byte* srcPtr = src.Ptr;
                byte* destPtr = dest.Ptr;
                ContrastFilter(destPtr, srcPtr, src.FrameType.Width, src.FrameType.Height,
                  src.FrameType.Width * 4, Value, Fps);
            }
        }
    }
}
