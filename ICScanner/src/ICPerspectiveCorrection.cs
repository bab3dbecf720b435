/*
 * A switch property whose frame filter runs the native findCorners on each frame and keeps the
 * last four corners found, under a lock. TransformImage uses those corners with the native
 * warpPerspective to map a bitmap onto an upright rectangle. Its size comes from the lengths of
 * the first two edges.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using IScanner;
using TIS.Imaging;

namespace ICScanner
{
	public class ICPerspectiveCorrection : ICPropertyBase, ISwitchProperty
	{

		TIS.Imaging.ICImagingControl mIC;
		bool mDefault;
		bool mEnabled;
		private PerspectiveCorrectionFilter _filter;

		public override void Reset()
		{
			Switch = mDefault;
		}

		public ICPerspectiveCorrection(IScanner.IScanner scanner, TIS.Imaging.ICImagingControl ic, PropertyID id)
			: base(scanner, id, PropertyType.SwitchProperty)
		{
			mIC = ic;
			_filter = new PerspectiveCorrectionFilter();
			var container = ic.Tag as FrameFilterContainer; container.AddFilter(_filter);
			_filter.Enabled = Switch;
		}

		public override bool Available
		{
			get { return true; }
		}

		/// <summary>
		/// Reflects only the most recent frame, and is false until some frame finds corners.
		/// </summary>
		public bool CornersAvailable
		{
			get {
				return _filter.HasCorners;
			}
		}

		/// <summary>
		/// Returns the last successful detection, which is retained even when later frames fail.
		/// Before any detection, all four points are (0,0).
		/// </summary>
		public Point[] Corners
		{
			get
			{
				return _filter.Corners;
			}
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
			set
			{
				mEnabled = value;
				try
				{
					if (_filter != null)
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

		/// <summary>
		/// Output width is the length of edge 0→1 and height the length of edge 1→2, each at least
		/// 1. Corners (10,10), (110,10), (110,60) give 100×50. Both strides assume 4 bytes per
		/// pixel, and the output keeps the source pixel format.
		/// </summary>
		public unsafe Bitmap TransformImage(Bitmap image)
		{
			int width = image.Width;
			int height = image.Height;
			// Read once, so all four points come from the same detection.
			Point[] corners = _filter.Corners;
			Point ttl = corners[0];
			Point ttr = corners[1];
			int tdx = ttl.X - ttr.X;
			int tdy = ttl.Y - ttr.Y;
			int maxX = Math.Max(1,(int)Math.Sqrt(tdx * tdx + tdy * tdy));
			ttl = corners[1];
			ttr = corners[2];

			tdx = ttl.X - ttr.X;
			tdy = ttl.Y - ttr.Y;
			int maxY = Math.Max(1, (int)Math.Sqrt(tdx * tdx + tdy * tdy));
			Bitmap dstImage = new Bitmap(maxX, maxY,image.PixelFormat);
			var bmpData = image.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadWrite, image.PixelFormat);
			var dstBitmapData = dstImage.LockBits(new Rectangle(0, 0, maxX, maxY), ImageLockMode.ReadWrite, dstImage.PixelFormat);
			byte* srcPtr, dstPtr;
			srcPtr = (byte*)bmpData.Scan0.ToPointer();
			dstPtr = (byte*)dstBitmapData.Scan0.ToPointer();
			WarpPerspective(srcPtr, width, height, width * 4, dstPtr, maxX, maxY, maxX * 4, corners[0].X, corners[0].Y, corners[1].X, corners[1].Y, corners[2].X, corners[2].Y, corners[3].X, corners[3].Y);
			image.UnlockBits(bmpData);
			dstImage.UnlockBits(dstBitmapData);
			return dstImage;
		}		
		#endregion


		public bool Default
		{
			get { return mDefault; }
		}

		[DllImport("AutoWB.dll", EntryPoint = "warpPerspective", CallingConvention = CallingConvention.Cdecl)]
		static extern unsafe void WarpPerspective(void* srcPtr, int width, int height, int stride, void* dstPtr, int dstwidth, int dstheight, int dststride, int x0, int y0, int x1, int y1, int x2, int y2, int x3, int y3);

		private class PerspectiveCorrectionFilter : IFilter
		{

			private bool _hasCorners;
			private Point[] _corners;
			[DllImport("AutoWB.dll", EntryPoint = "findCorners", CallingConvention = CallingConvention.Cdecl)]
			static extern unsafe bool FindCorners(void* dest, void* src, int width, int height, int stride, int* x0, int* y0, int* x1, int* y1, int* x2, int* y2, int* x3, int* y3);

			/// <summary>
			/// Guards _corners and _hasCorners between Transform and the two getters.
			/// </summary>
			private object _lock = new object();

			public PerspectiveCorrectionFilter()
			{
				_hasCorners = false;
				_corners = new int[] { 0, 1, 2, 3}.Select(x => new Point(0,0)).ToArray();
			}

			public bool Enabled { get; set; }

			public Point[] Corners
			{
				get
				{
					bool lockTaken = false;
					Point[] c;
					try
					{
						// Enter with lockTaken plus Exit in finally releases the monitor only if
						// it was actually acquired.
						Monitor.Enter(_lock, ref lockTaken);
						c = _corners;
					}
					finally
					{
						if (lockTaken)
						{
							Monitor.Exit(_lock);
						}
					}
					return c;
				}
			}

			public bool HasCorners
			{
				get
				{
					bool lockTaken = false;
					bool hasCorners;
					try
					{
						Monitor.Enter(_lock, ref lockTaken);
						hasCorners = _hasCorners;
					}
					finally
					{
						if (lockTaken)
						{
							Monitor.Exit(_lock);
						}
					}
					return hasCorners;
				}
			}


			public unsafe void Transform(IFrame src, IFrame dest)
			{
				bool lockTaken = false;
				try
				{
					Monitor.Enter(_lock, ref lockTaken);

					int x0, y0, x1, y1, x2, y2, x3, y3;
					byte* srcPtr = src.Ptr;
					byte* destPtr = dest.Ptr;
					// The native call receives the destination frame as well as the source frame.
					_hasCorners = FindCorners(destPtr, srcPtr,
															 src.FrameType.Width, src.FrameType.Height,
															 src.FrameType.Width * 4,
															 &x0, &y0, &x1, &y1, &x2, &y2, &x3, &y3);

					if (_hasCorners)
					{
						// A new array is built instead of changing the old one, so arrays already
						// handed out by Corners stay unchanged.
						_corners = new Point[] { new Point(x0, y0), new Point(x1, y1), new Point(x2, y2), new Point(x3, y3) };
					}
				}
				finally
				{
					if (lockTaken)
					{
						Monitor.Exit(_lock);
					}
				}
			}
		}
	}
}
