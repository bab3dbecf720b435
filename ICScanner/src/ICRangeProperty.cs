/*
 * Wraps a device range property, passing the range limits, default, value, availability and
 * refresh straight through without conversion.
 */
using System;
using IScanner;
using TIS.Imaging;

namespace ICScanner
{
    class ICRangeProperty : ICPropertyBase, IRangeProperty
    {
        private VCDRangeProperty mProperty;

        public ICRangeProperty(IScanner.IScanner scanner, VCDRangeProperty property, PropertyID id)
            : base(scanner, id, PropertyType.RangeProperty)
        {
            mProperty = property;
        }

        public override void Reset()
        {
            // Restores the device's own default, not a value kept in this class.
            Value = Default;
        }

        public override bool Available
        {
            get { return mProperty.Available; }
        }

        public int Default
        {
            get { return mProperty.Default; }
        }

        public int Minimum
        {
            get { return mProperty.RangeMin; }
        }

        public int Maximum
        {
            get { return mProperty.RangeMax; }
        }

        public int Value
        {
            get { return mProperty.Value; }
            // The value goes to the device with no check here; keeping it within Minimum..Maximum
            // is up to callers and the device.
            set { mProperty.Value = value; }
        }

        public override bool ReadOnly
        {
            get { return mProperty.ReadOnly; }
        }

        public override void Update()
        {
            mProperty.Update();
        }

        public override string MetaData
        {
            get { return string.Empty; }
        }
    }
}
