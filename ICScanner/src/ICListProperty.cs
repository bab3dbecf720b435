/*
 * Wraps a device string-map property as a list property. Availability, read-only state, refresh
 * and the selected string pass straight to the device object, which is disposed together with the
 * wrapper.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IScanner;
using TIS.Imaging;

namespace ICScanner
{
    class ICListProperty : ICPropertyBase, IListProperty
    {
        private VCDMapStringsProperty mProperty;
        
        public override void Reset()
        {
            this.Value = this.Default; 
        }

        public ICListProperty(IScanner.IScanner scanner, VCDMapStringsProperty property, PropertyID id)
            : base(scanner, id, PropertyType.ListProperty)
        {
            mProperty = property;
        }

        protected override void Dispose(bool disposing)
        {
            // Repeat calls do nothing, and the device object is disposed only on explicit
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

        public string Default
        {
            // The device default is an index into Strings, turned into its string here.
            get { return mProperty.Strings[mProperty.Default]; }
        }

        public List<string> Values
        {
            // A new copy on each call, so changes made by callers do not reach the device list.
            get { return new List<string>(mProperty.Strings.ToArray()); }
        }

        public string Value
        {
            get
            {
                return mProperty.String;
            }
            set
            {
                // The string should be one of Values; nothing here checks it before handing
                // it to the device.
                mProperty.String = value;
            }
        }

        public override string MetaData
        {
            get { return string.Empty; }
        }
    }
}
