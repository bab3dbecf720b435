/*
 * Provides brightness as a software range from -100 to 100 that drives a gamma value in a frame
 * filter added to the imaging control's filter container. Value maps piecewise onto gamma: -100..0
 * onto 0.6..1.0 and 0..100 onto 1.0..1.4, with Transform doing both directions. The nested filter
 * rebuilds a native lookup table for each accepted gamma and runs the native gamma routine on
 * frames while gamma differs from 1.
 */
using System;
using System.Runtime.InteropServices;
using IScanner;
using System.Windows.Forms;
using TIS.Imaging;

namespace ICScanner
{
    class ICBrightness : ICPropertyBase, IRangeProperty
    {
        private Filter _gammaFilter = new Filter();

        public ICBrightness(IScanner.IScanner scanner, ICImagingControl ic, PropertyID id)
            : base(scanner, id, PropertyType.RangeProperty)
        {
            // Without a FrameFilterContainer in the control's Tag, the filter is never registered
            // and the property marks itself invalid, so the factory does not keep it.
            FrameFilterContainer frameFilterContainer = ic.Tag as FrameFilterContainer;
            if (frameFilterContainer != null)
            {
                _gammaFilter.Gamma = 1;
                frameFilterContainer.AddFilter(_gammaFilter);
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
            get { return !(_gammaFilter == null); }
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
                // Example: gamma 1.2 gives 120, which the upper branch maps to 2.5 * 120 - 250 =
                // 50. Gamma 0.6 gives 60, which the lower branch maps to -100.
                float value = _gammaFilter.Gamma * 100;
                if (value >= 100)
                    value = Transform(value, 0, 100, 100, 140);
                else
                    if (value < 100)
                        value = Transform(value, -100, 0, 60, 100);

                return (int)Math.Round(value);
            }
            set 
            {
                // This is the inverse of the getter: -100 gives 0.4 * -100 + 100 = 60, so gamma
                // 0.6, and 50 gives 120, so gamma 1.2. Exactly 0 sets gamma 1, which turns the
                // filter off through Enabled.
                if (value < 0)
                    _gammaFilter.Gamma = Transform(value, 60, 100, -100, 0) / 100;
                if (value > 0)
                    _gammaFilter.Gamma = Transform(value, 100, 140, 0, 100) / 100;
                if (value == 0)
                    _gammaFilter.Gamma = 1f; 
            }
        }

        /// <summary>
        /// Maps x linearly from min2..max2 onto min1..max1, so the output range comes first: x =
        /// min2 yields min1 and x = max2 yields max1.
        /// </summary>
        float Transform(float x, float min1, float max1, float min2, float max2)
        {
            float steigung = (max1 - min1) / (max2 - min2);
            float korrektur = min1 - steigung * min2;
            return steigung * x + korrektur;
        }

        public override bool ReadOnly
        {
            get { return false; }
        }

        public override void Update()
        {
        }

        private class Filter: IFilter
        {
            [DllImport("AutoWB.dll", CallingConvention = CallingConvention.Cdecl)]
            unsafe static extern void GammaFilter(void* dest, void* src, Int32 width, Int32 height, Int32 stride, Int32 value);

            [DllImport("AutoWB.dll", CallingConvention = CallingConvention.Cdecl)]
            static extern void UpdateGammaLookUpTable(float gamma); 

            public FrameFilter Parent { get; set; }

            private float _gamma = 0;

            public Filter()
            {
                UpdateGammaLookUpTable(1);
            }

            public float Gamma
            {
                get { return _gamma; }
                set 
                {
                    // A gamma of 0 is ignored, keeping the previous value and lookup table.
                    if (value != 0)
                    {
                        _gamma = value;
                        UpdateGammaLookUpTable(_gamma);
                    }
                }
            }

            public unsafe void Transform(IFrame src, IFrame dest)
            {
                var pbSrc = src.Ptr;
                var pbDest = dest.Ptr;
                // The stride is Width * 4, so frames are taken as four bytes per pixel. Gamma
                // reaches native code only through the lookup table update.
                GammaFilter(pbDest, pbSrc, src.FrameType.Width, src.FrameType.Height, src.FrameType.Width * 4, 0);
            }

            public bool Enabled
            {
                get { return !(Gamma == 1); }
                set {}
            }
        }
    }
}
