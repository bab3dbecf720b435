/*
 * A list property choosing between colour and grayscale output. When the camera offers a colour
 * video format, a native monochrome filter is added to the frame filter container, and selecting
 * "Grayscale" turns it on. Without a colour format, only "Grayscale" is offered and there is no
 * filter.
 */
using System.Windows.Forms;
using IScanner;
using System;
using TIS.Imaging;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace ICScanner
{
	class ICColorFormat : ICPropertyBase, IListProperty
	{
		List<string> mColorFormats = new List<string>(){ "Color", "Grayscale" };
		
		TIS.Imaging.ICImagingControl mIC;
		string mDefault = "Color";
		string mValue = "Color";
		Filter _filter = new Filter();

		public ICColorFormat(IScanner.IScanner scanner, TIS.Imaging.ICImagingControl ic, PropertyID id)
			: base(scanner, id, PropertyType.ListProperty)
		{
			mIC = ic;

			//Only enable color formats if there is a color format available.
			bool colorExists = mIC.VideoFormats.Any(fmt => new string[] { "RGB", "UYVY", "BY8", "YUY2" }.Any(prefix => fmt.Name.Contains(prefix)));
			if (colorExists)
			{
				mColorFormats = new List<string>(){ "Color", "Grayscale" };
				
				var container = ic.Tag as FrameFilterContainer; container.AddFilter(_filter);
			}
			else
			{
				mColorFormats = new List<string>() { "Grayscale" };
				mDefault = "Grayscale";
				// A null filter makes the Value setter skip filter toggling.
				_filter = null;
			}
			
			// The start value is the first entry: "Color" when colour exists, otherwise
			// "Grayscale".
			mValue = mColorFormats.First();
		}

		public override void Reset()
		{
			Value = Default;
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

		public string Default
		{
			get { return mDefault; }
		}

		public List<string> Values
		{
			get { return mColorFormats; }
		}

		public string Value
		{
			get { return mValue; }
			// The comparison is case-sensitive. An unknown value throws before any event fires; a
			// valid one raises pre-update, stores the value, toggles the filter, then raises
			// update.
			set
			{
				if (mColorFormats.Contains(value))
				{
					RaisePropertyPreUpdate();

					mValue = value;
					if (_filter != null)
					{
						_filter.Enabled = mValue == "Grayscale";
					}

					RaisePropertyUpdate();
				}
				else
				{
					throw new Exception("Color format does not exist.");
				}
			}
		}

		class Filter : IFilter
		{
			private bool _enabled;
			[DllImport("AutoWB.dll", EntryPoint = "monochromFilter", CallingConvention = CallingConvention.Cdecl)]
			static unsafe extern void MonochromFilterFunc(void* dest, void* src, int width, int height, int stride);
            public unsafe void Transform(IFrame src, IFrame dest)
            {
                byte* srcPtr = src.Ptr;
                byte* destPtr = dest.Ptr;
                // The stride assumes 4 bytes per pixel.
                MonochromFilterFunc(destPtr, srcPtr,
                                                src.FrameType.Width,
                                                src.FrameType.Height,
                                                src.FrameType.Width * 4);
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
