/*
 * A switch property that turns a histogram-adjustment frame filter on and off. The filter is added
 * to the frame filter container carried in the imaging control's Tag. Each frame is passed to the
 * native histogramAdjustment routine, together with a reusable scratch buffer. At construction,
 * three colour lookup tables are loaded from PNG files, and LutData hands out the one that matches
 * the scanner's device type.
 */
using IScanner;
using System;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using TIS.Imaging;

namespace ICScanner
{
    public class ICAutoColor : ICPropertyBase, ISwitchProperty
    {
        /// <summary>
        /// Each table holds 16384 values built by GetLutData and is filled once, in the
        /// constructor.
        /// </summary>
        private short[] _lutDataP031;
        private short[] _lutDataLightArray;
        private short[] _lutDataUSB3Cam;
        TIS.Imaging.ICImagingControl mIC;
        bool mDefault;
        bool mEnabled;
        private HistogramAdjustmentFilter _filter;
        private readonly IScanner.IScanner _scanner;

        /// <summary>
        /// LIGHT_ARRAY gives the lightarray table, USB2_CAM gives the p031 table, and any other
        /// type gives the usb3cam table. The cast throws InvalidCastException if the scanner is not
        /// an ICScanner.
        /// </summary>
        public short[] LutData
        {
            get
            {
                var scanner = (ICScanner)_scanner;
                switch (scanner.ScannerType)
                {
                    case ICScanner.ScannerDeviceType.LIGHT_ARRAY:
                        return _lutDataLightArray;
                    case ICScanner.ScannerDeviceType.USB2_CAM:
                        return _lutDataP031;
                    default:
                        return _lutDataUSB3Cam;
                }
            }
        }
        /// <summary>
        /// Goes through the Switch setter, so the filter state and the update event follow the
        /// reset.
        /// </summary>
        public override void Reset()
        {
            Switch = mDefault;
        }

        public ICAutoColor(IScanner.IScanner scanner, TIS.Imaging.ICImagingControl ic, PropertyID id)
            : base(scanner, id, PropertyType.SwitchProperty)
        {
            mIC = ic;
            _scanner = scanner;
			_filter = new HistogramAdjustmentFilter();
			// Tag must hold a FrameFilterContainer; otherwise the `as` cast yields null and
			// AddFilter throws a NullReferenceException.
			var container = ic.Tag as FrameFilterContainer; container.AddFilter(_filter);
            // mEnabled is still false here, so the filter starts disabled.
            _filter.Enabled = Switch;
            // All three files are read here, and the Bitmap constructor throws if a file cannot be
            // opened.
            _lutDataLightArray = GetLutData("lightarray_lut.png");
            _lutDataP031 = GetLutData("p031_lut.png");
            _lutDataUSB3Cam = GetLutData("usb3cam_lut.png");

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



        #region ISwitchProperty Members

        public bool Switch
        {
            get
            {
                return mEnabled;
            }
            // The update event is raised only when the filter accepts the new state. On failure,
            // the switch falls back to false and a new, empty exception replaces the original one.
            set
            {
                mEnabled = value;
                try
                {
                    _filter.Enabled = mEnabled;
                }
                catch (Exception)
                {
                    mEnabled = false;
                    throw new Exception();
                }
                RaisePropertyUpdate();
            }
        }

        public bool Default
        {
            get { return mDefault; }
        }
        #endregion
        /// <summary>
        /// Reads a 64-pixel-wide image made of 16x16 patches, four patches per row and four rows,
        /// so 16 patches in all. Each patch becomes a 1024-entry block of B, G, R, 255 quadruples.
        /// Example: patch 5 is read from the file at offset (16,16), and its pixel i=2, pixelLine=3
        /// comes from (18,19). That pixel is written at 2*4 + 3*64 + 5*1024 = 5320 through 5323.
        /// </summary>
        private short[] GetLutData(string filename)
        {
            const int patchSize = 16;
            const int fileWidth = 4 * patchSize;                                        //4 patches per line in the file

            var filepath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, filename);
            if (!File.Exists(filepath))
            {
                // The fallback path in the ScannerProperties subfolder is not checked for
                // existence again.
                filepath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ScannerProperties\\" + filename);
            }
            var bitmap = new System.Drawing.Bitmap(filepath);
            // 16 patches × 16 × 16 pixels × 4 channels = 16384 entries.
            var data = new short[16384];
            int tableDestStrideVertical = 1024;
            int tableDestStrideHorizontal = 64;
            int filePixelOffsetHorizontal = 0;
            int filePixelOffsetVertical = 0;

            for (int lineIndex = 0; lineIndex < 16 ; lineIndex++)
            {
                for (int pixelLine = 0; pixelLine < patchSize; pixelLine++)
                {
                    for (int i = 0; i < patchSize; i++)
                    {
                        //write one pixel line from file to buffer
                        System.Drawing.Color pixel = bitmap.GetPixel(filePixelOffsetHorizontal + i, filePixelOffsetVertical + pixelLine);
                        data[i * 4 + pixelLine * tableDestStrideHorizontal + lineIndex * tableDestStrideVertical] = pixel.B;
                        data[i * 4 + pixelLine * tableDestStrideHorizontal + lineIndex * tableDestStrideVertical + 1] = pixel.G;
                        data[i * 4 + pixelLine * tableDestStrideHorizontal + lineIndex * tableDestStrideVertical + 2] = pixel.R;
                        // The fourth entry of each quadruple is always 255, whatever the file
                        // holds.
                        data[i * 4 + pixelLine * tableDestStrideHorizontal + lineIndex * tableDestStrideVertical + 3] = 255;
                    }
                }
                // Advances the horizontal offset by one patch; after four patches (64 pixels) it
                // wraps to the next band 16 pixels down.
                filePixelOffsetHorizontal += patchSize;
                if (filePixelOffsetHorizontal >= fileWidth)
                {
                    filePixelOffsetHorizontal = 0;
                    filePixelOffsetVertical += patchSize;
                }
            }
            bitmap.Dispose();

            return data;
        }

        private class HistogramAdjustmentFilter : IFilter
        {
            private bool _enabled;
            /// <summary>
            /// Holds three shorts per pixel and is reallocated only when the frame width or height
            /// changes.
            /// </summary>
            short[] _hlsBuffer;
            int _lastWidth;
            int _lastHeight;

            [DllImport("AutoWB.dll", EntryPoint = "histogramAdjustment", CallingConvention = CallingConvention.Cdecl)]
            static unsafe extern void HistogramAdjustment(void* dest, void* src, void* hlsBuffer, int hlsStride, int width, int height, int stride);

            public unsafe void Transform(IFrame src, IFrame dest)
            {
                int width = src.FrameType.Width;
                int height = src.FrameType.Height;
                // The stride assumes 4 bytes per pixel and no row padding.
                int stride = width * 4;

                byte* srcPtr = src.Ptr;
                byte* destPtr = dest.Ptr;
                if (_hlsBuffer == null || _lastWidth != width || _lastHeight != height)
                {
                    _hlsBuffer = new short[width * height * 3];
                    _lastWidth = width;
                    _lastHeight = height;
                }
                fixed (short* hlsPtr = _hlsBuffer)
                {
                    // hlsStride is the scratch row length in bytes: 3 shorts × 2 bytes = 6 per
                    // pixel, so a 640-wide frame gives 3840. `fixed` pins the buffer during the
                    // native call.
                    HistogramAdjustment(destPtr, srcPtr, hlsPtr, width * 6, width, height, stride);
                }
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
        }
    }

}
