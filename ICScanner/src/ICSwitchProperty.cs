/*
 * Wraps a device on/off property, passing availability, state and refresh to the device object,
 * which is disposed together with the wrapper.
 */
using IScanner;
using TIS.Imaging;

namespace ICScanner
{
    class ICSwitchProperty : ICPropertyBase, ISwitchProperty
    {
        private VCDSwitchProperty mProperty;

        public ICSwitchProperty(IScanner.IScanner scanner, VCDSwitchProperty property, PropertyID id)
            : base(scanner, id, PropertyType.SwitchProperty)
        {
            mProperty = property;
        }

        protected override void Dispose(bool disposing)
        {
            // Repeat calls do nothing, and the device object is released only on explicit
            // disposal.
            if (!disposed)
            {
                if (disposing)
                {
                    if (mProperty != null)
                    {
                        mProperty.Dispose();
                    }
                }

                disposed = true;
            }
        }

        public override void Reset()
        {
            // Default is fixed at true, so Reset always switches the property on, whatever the
            // device's own default is.
            Switch = Default;
        }

        public override bool Available
        {
            get { return mProperty.Available; }
        }

        public override bool ReadOnly
        {
            get { return mProperty.ReadOnly; }
        }

        public override void Update()
        {
            mProperty.Update();
        }

        public bool Switch
        {
            get { return mProperty.Switch; }
            set { mProperty.Switch = value; }
        }

        public bool Default
        {
            get { return true; }
        }

        public override string MetaData
        {
            get { return string.Empty; }
        }
    }
}
