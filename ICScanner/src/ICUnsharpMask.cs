/*
 * Turns an unsharp-mask sharpening pass on and off as a switch property. The constructor registers
 * a private filter with the frame filter container stored in the imaging control's Tag, and
 * afterwards the switch only toggles that filter's Enabled flag rather than adding or removing it.
 * Sharpening is on by default, and Reset restores that.
 */
using System;
using System.Runtime.InteropServices;
using TIS.Imaging;
using IScanner;

namespace ICScanner
{
    class ICUnsharpMask : ICPropertyBase, ISwitchProperty
    {
        TIS.Imaging.ICImagingControl mIC;
        Filter _filter = null;

        /// <summary>
        /// Wraps a native routine that reads the source frame and writes the sharpened result into
        /// the destination frame.
        /// </summary>
        class Filter : IFilter
        {
            [DllImport("AutoWB.dll", EntryPoint = "unsharpmaskfilter", CallingConvention = CallingConvention.Cdecl)]
            unsafe static extern void Unsharpmaskfilterfunc(void* dest, void* src, int width, int height, int stride);

            public unsafe void Transform(IFrame src, IFrame dest)
            {
                byte* srcData = src.Ptr;
                byte* destData = dest.Ptr;
                // The stride passed is width times 4, so rows are treated as 4 bytes per pixel
                // with no padding; a 640-pixel-wide frame gives 2560 bytes per row.
                Unsharpmaskfilterfunc(destData, srcData, src.FrameType.Width, src.FrameType.Height, src.FrameType.Width * 4);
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
                }
            }
            bool _enabled = true;
        }
        public override void Reset()
        {
            Switch = mDefault;
        }

        bool mDefault = true;
        bool mEnabled = true;

        public ICUnsharpMask(IScanner.IScanner scanner, TIS.Imaging.ICImagingControl ic, IScanner.PropertyID id)
            : base(scanner, id, PropertyType.SwitchProperty)
        {
            mIC = ic;
            _filter = new Filter();
            FrameFilterContainer container = ic.Tag as FrameFilterContainer;
            container.AddFilter(_filter);
            // Copies the switch's current state, which is on at construction, into the newly
            // registered filter.
            _filter.Enabled = Switch;
        }

        public override bool Available
        {
            get
            {
                return true;
            }
        }

        public override bool ReadOnly
        {
            get
            {
                return false;
            }
        }

        public override void Update()
        {
        }

        public bool Switch
        {
            get
            {
                return mEnabled;
            }
            set
            {
                mEnabled = value;
               
                try
                {
                    if (_filter != null)
                    {
                        _filter.Enabled = mEnabled;
                    }
                }
                catch (Exception)
                {
                    mEnabled = false;
                    throw new Exception();
                }
            }
        }

        public bool Default
        {
            get
            {
                return mDefault;
            }
        }
    }
}
