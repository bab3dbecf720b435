/*
 * A switch property that only stores a bool and raises the update event. Nothing in this class
 * touches the camera or a frame filter.
 */
using System.Windows.Forms;
using IScanner;
using TIS.Imaging;

namespace ICScanner
{
	class ICHFlip : ICPropertyBase, ISwitchProperty
	{
		
		TIS.Imaging.ICImagingControl mIC;
		/// <summary>
		/// Never assigned, so Default and Reset always mean false.
		/// </summary>
		bool mDefault;
		bool mEnabled;

		public override void Reset()
		{
			Switch = mDefault;
		}

		public ICHFlip(IScanner.IScanner scanner, TIS.Imaging.ICImagingControl ic, PropertyID id)
			: base(scanner, id, PropertyType.SwitchProperty)
		{
			mIC = ic;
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
				mEnabled = value;
				RaisePropertyUpdate();
			}
		}

		public bool Default
		{
			get { return mDefault; }
		}

		#endregion
	}
}
