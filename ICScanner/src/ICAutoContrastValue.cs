/*
 * Exposes a signed contrast amount from -100 to 100 that is forwarded to the scanner's Contrast2
 * property, and is offered only while that property's switch is on. Contrast2 is looked up by ID
 * at construction and looked up again on later use if it was not found then.
 */
using System;
using TIS.Imaging;
using IScanner;

namespace ICScanner
{
    class ICAutoContrastValue: ICPropertyBase, IRangeProperty
    {
        ICContrast2 _pAutoContrast;
        int _value;

        public ICAutoContrastValue(IScanner.IScanner scanner, TIS.Imaging.ICImagingControl ic, IScanner.PropertyID id)
              : base(scanner, id, PropertyType.RangeProperty)
        {
            _pAutoContrast = (ICContrast2)scanner.FindProperty(PropertyID.Contrast2);
        }

        public override void Reset()
        {
            Value = Default;
        }

        public override bool Available
        {
            get
            {
                if (_pAutoContrast == null)
                {
                    _pAutoContrast = (ICContrast2)Scanner.FindProperty(PropertyID.Contrast2);
                }
                return _pAutoContrast != null && _pAutoContrast.Switch == true;
            }
        }

        public int Default
        {
            get { return 0; }
        }

        public int Minimum
        {
            get { return -100; }
        }

        public int Maximum
        {
            get { return 100; }
        }

        public int Value
        {

            get { return _value; }
            set
            {
                // Clamps before storing, so setting 150 keeps 100 and -250 keeps -100; the value
                // is kept locally even when no Contrast2 property exists to receive it.
                _value = Math.Min(Maximum, Math.Max(Minimum, value));
                if (_pAutoContrast == null)
                {
                    _pAutoContrast = (ICContrast2)Scanner.FindProperty(PropertyID.Contrast2);
                }
                if (_pAutoContrast != null)
                {
                    _pAutoContrast.Value = _value;
                }
            }
        }
        public override bool ReadOnly { get { return false; } }

        public override void Update()
        {
        }
    }
}
