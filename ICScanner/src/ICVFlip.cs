using TIS.Imaging;

using IScanner;

namespace ICScanner
{
    /// <summary>
    /// Horizontal and vertical flip are supposed to be used for people
    /// that use a camera from the back or have a mirror in front of the lens
    /// </summary>
    class ICVFlip : ICPropertyBase, ISwitchProperty
    {
        TIS.Imaging.ICImagingControl mIC;

        /// <summary>
        /// Both the default and the current state start as false.
        /// </summary>
        bool mDefault;
        bool mEnabled;

        public override void Reset()
        {
            Switch = mDefault;
        }

        public ICVFlip(IScanner.IScanner scanner, TIS.Imaging.ICImagingControl ic, IScanner.PropertyID id)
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
            get
            {
                return mDefault;
            }
        }
    }
}
