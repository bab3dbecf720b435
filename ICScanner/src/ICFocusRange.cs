/*
 * Exposes a camera's focus setting as a range property. The constructor looks up the focus value's
 * range interface on an ICImagingControl, and every member after that forwards default, bounds,
 * value, read-only state and update calls to that interface.
 */
using System;

using TIS.Imaging;

using IScanner;

namespace ICScanner
{
    public class ICFocusRange : ICPropertyBase, IRangeProperty
    {
        private VCDRangeProperty mProperty;

        public ICFocusRange(IScanner.IScanner scanner, ICImagingControl ic, PropertyID id) :
            base(scanner, id, PropertyType.RangeProperty)
		{
            // The lookup asks for the focus item's value element through its range interface; the
            // cast result is null when the device offers no such interface.
            mProperty = (VCDRangeProperty)ic.VCDPropertyItems.FindInterface
                 (
                   TIS.Imaging.VCDGUIDs.VCDID_Focus,
                   TIS.Imaging.VCDGUIDs.VCDElement_Value,
                   TIS.Imaging.VCDGUIDs.VCDInterface_Range
                 );
            if (mProperty == null)
            {
                this.IsValid = false;
            }
        }

        public override void Reset()
        {
            // Writing Default through Value sends it to the device through the range interface.
            this.Value = Default;
        }

        public override bool Available
        {
            get
            {
                // IsValid is tested first so that, through short-circuiting, a failed lookup never
                // dereferences the null mProperty; the other members have no such guard and assume
                // the lookup succeeded.
                return this.IsValid && mProperty.Available;
            }
        }

        public int Default
        {
            get
            {
                return mProperty.Default;
            }
        }

        public int Minimum
        {
            get
            {
                return mProperty.RangeMin;
            }
        }

        public int Maximum
        {
            get
            {
                return mProperty.RangeMax;
            }
        }

        public int Value
        {
            get
            {
                return mProperty.Value;
            }
            set
            {
                mProperty.Value = value;
            }
        }

        public override bool ReadOnly
        {
            get
            {
                return mProperty.ReadOnly;
            }
        }
        
        public override void  Update()
        {
            mProperty.Update();
		}
	}
}
