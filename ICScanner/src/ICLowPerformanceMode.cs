/*
 * A switch property that swaps the camera's video format. On picks a binning-factor-2 format of
 * the current subtype at its maximum size. Off picks a large colour or mono format that offers a
 * frame rate above 1. Live video is stopped around the change and restarted, and the Framerate
 * property is refreshed afterwards.
 */
using System.Windows.Forms;
using IScanner;
using TIS.Imaging;
using System;
using System.Linq;

namespace ICScanner
{
	class ICLowPerformanceMode : ICPropertyBase, ISwitchProperty
	{	
		
		TIS.Imaging.ICImagingControl mIC;
		bool mDefault;
		bool mEnabled;
		string oldVideoformat;

		public override void Reset()
		{
			Switch = Default;
		}

		public ICLowPerformanceMode(IScanner.IScanner scanner, TIS.Imaging.ICImagingControl ic, PropertyID id)
			: base(scanner, id, PropertyType.SwitchProperty)
		{
			mIC = ic;
			// Captured once at construction and not read again.
			oldVideoformat = mIC.VideoFormat;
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
			set
			{
				// Any exception inside sets the switch back to false and is replaced by a new,
				// empty exception.
				mEnabled = value;
				try
				{
					var liveState = mIC.LiveVideoRunning;
					if (liveState)
					{
						RaiseOnLiveStop();
						mIC.LiveStop();
						RaiseOnLiveStopped();
					}

					string newVideoFormat = string.Empty;
					if (mEnabled)
					{
						// If no binning-2 description matches the current subtype, the current
						// format is kept.
						newVideoFormat = mIC.VideoFormat;
						foreach (var vidformatdesc in mIC.VideoFormatDescs)
						{
							if (mIC.VideoFormatCurrent.FrameType.Subtype == vidformatdesc.Subtype &&
								vidformatdesc.BinningFactor == 2)
							{
								newVideoFormat = vidformatdesc.CreateVideoFormat(vidformatdesc.MaxSize);
								break;
							}
						}
					}
					else
					{
						// Order the video formats by resolution, largest first
						var formats = mIC.VideoFormats.ToList();
						// The negated area difference sorts largest first: 1920x1080 comes before
						// 640x480.
						formats.Sort((VideoFormat a, VideoFormat b) => { return (a.Width * a.Height - b.Width * b.Height) * -1; });

						// Side effect: trying a format sets it on the camera in order to read its
						// frame rates.
						Func<VideoFormat, bool> hasFrameRate = (VideoFormat format) =>
						{
							mIC.VideoFormat = format.Name;
							return mIC.DeviceFrameRates.Max() > 1f;
						};

						// The outer loop runs over the name substrings, so an RGB format of any
						// size beats a larger Y800 one. The query runs lazily at First(), which
						// throws if nothing matches; that exception is caught below.
						var codecResMax = from fmt in new string[] { "RGB", "UYVY", "BY8", "Y800", "YUY2" }
												 from f in formats where f.Name.Contains(fmt)
												 where f != null
												 where hasFrameRate(f)
												 select f;
						
						newVideoFormat = codecResMax.First().Name;
						
					}
					mIC.VideoFormat = newVideoFormat;
					// The frame rates on offer depend on the format, so the Framerate property is
					// refreshed.
					ICPropertyFactory.Properties[mIC].Find(o => o.ID == PropertyID.Framerate).Update();
					RaisePropertyUpdate();
					if (liveState)
					{
						// Only a start event is raised here; the stop path raises both stop and
						// stopped.
						RaiseOnLiveStart();
						mIC.LiveStart();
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
			get { return mDefault; }
		}
		#endregion
	}
}
