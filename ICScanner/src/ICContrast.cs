/*
 * Provides contrast as a software range from -100 to 100, held as a fraction in a frame filter
 * added to the imaging control's filter container. Setting Value raises the pre-update and update
 * notifications around the change. The filter rebuilds a native lookup table for each new contrast
 * and reports itself enabled only while contrast is non-zero.
 */
using System;
using System.Runtime.InteropServices;
using TIS.Imaging;
using IScanner;
using System.Windows.Forms;

namespace ICScanner
{
    class ICContrast : ICPropertyBase, IRangeProperty
    {
        private Filter _contrastFilter = new Filter();
        
        public ICContrast(IScanner.IScanner scanner, ICImagingControl ic, PropertyID id)
            : base(scanner, id, PropertyType.RangeProperty)
        {
            // Without a FrameFilterContainer in the control's Tag, the filter is never registered
            // and the property marks itself invalid.
            FrameFilterContainer frameFilterContainer = ic.Tag as FrameFilterContainer;
            if (frameFilterContainer != null)
            {
                frameFilterContainer.AddFilter(_contrastFilter);
            }
            else
            {
                IsValid = false;
            }
        }

        public override void Reset()
        {
            Value = Default;
        }

        public override bool Available
        {
            get { return !(_contrastFilter == null); }
        }

        public int Default
        {
            get { return 0; }
        }

        public int Minimum
        {
            get { return -100; }
        }

        public int Maximum
        {
            get { return 100; }
        }

        public int Value
        {
            get
            {
                // The cast truncates toward zero rather than rounding.
                return (int) (_contrastFilter.Contrast*100);
            }
            set
            {
                RaisePropertyPreUpdate();
                // Stored as a fraction: 50 becomes 0.5 and -100 becomes -1.
                _contrastFilter.Contrast = value/100f;
                RaisePropertyUpdate();
            }
        }

        public override bool ReadOnly
        {
            get { return false; }
        }

        public override void Update()
        {
        }

        private class Filter : IFilter
        {
            [DllImport("AutoWB.dll", CallingConvention = CallingConvention.Cdecl)]
            private unsafe static extern void ContrastFilter(void* dest, void* src, Int32 width, Int32 height, Int32 stride, Int32 value);

            [DllImport("AutoWB.dll", CallingConvention = CallingConvention.Cdecl)]
            private static extern void UpdateContrastLookUpTable(float contrast); 

            public FrameFilter Parent { get; set; }

            private float _contrast = 0;

            public Filter()
            {
                // Primes the native table for a contrast of 0, matching the field's starting
                // value.
                UpdateContrastLookUpTable(0);
            }

            public float Contrast
            {
                get { return _contrast; }
                set
                {
                    _contrast = value;
                    UpdateContrastLookUpTable(_contrast);
                }
            }

            public unsafe void Transform(IFrame src, IFrame dest)
            {
                var pbSrc = src.Ptr;
                var pbDest = dest.Ptr;
                // The stride is Width * 4, so frames are taken as four bytes per pixel. Contrast
                // itself reaches native code only through the lookup table update.
                ContrastFilter(pbDest, pbSrc, src.FrameType.Width, src.FrameType.Height, src.FrameType.Width * 4, 0);
            }

            public bool Enabled
            {
                get { return !(_contrast == 0); }
                set {}
            }
        }
    }
}
