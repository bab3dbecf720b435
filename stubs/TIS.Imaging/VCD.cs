// Stands in for The Imaging Source camera SDK (TIS.Imaging): the device's VCD properties, held in
// memory with their ranges.
using System;
using System.Collections.Generic;

namespace TIS.Imaging
{
    /// <summary>
    /// Names of VCD items, elements and interfaces, as FindInterface takes them.
    /// </summary>
    public class VCDIDs
    {
        public const string VCDID_Contrast = "Contrast";
        public const string VCDID_Hue = "Hue";
        public const string VCDID_Saturation = "Saturation";
        public const string VCDID_WhiteBalance = "WhiteBalance";
        public const string VCDID_Gain = "Gain";
        public const string VCDID_Focus = "Focus";
        public const string VCDElement_Value = "Value";
        public const string VCDElement_OnePush = "OnePush";
        public const string VCDInterface_Range = "Range";
        public const string VCDInterface_Switch = "Switch";
        public const string VCDInterface_MapStrings = "MapStrings";
        public const string VCDInterface_Button = "Button";
    }

    /// <summary>
    /// The same names under the second class name the SDK's callers use.
    /// </summary>
    public class VCDGUIDs : VCDIDs
    {
    }

    /// <summary>
    /// One interface of a VCD item; values live in memory only.
    /// </summary>
    public class VCDPropertyInterface : IDisposable
    {
        public bool Available { get { return true; } }
        public bool ReadOnly { get { return false; } }

        /// <summary>
        /// Re-reads the value from the device; the stand-in holds it in memory already.
        /// </summary>
        public void Update()
        {
        }

        public void Dispose()
        {
        }
    }

    public class VCDRangeProperty : VCDPropertyInterface
    {
        private int _value;

        internal VCDRangeProperty(int min, int max, int def)
        {
            RangeMin = min;
            RangeMax = max;
            Default = def;
            _value = def;
        }

        public int RangeMin { get; private set; }
        public int RangeMax { get; private set; }
        public int Default { get; private set; }

        /// <summary>
        /// A value outside the range is refused, as a device refuses it.
        /// </summary>
        public int Value
        {
            get { return _value; }
            set
            {
                if (value < RangeMin || value > RangeMax)
                {
                    throw new ArgumentOutOfRangeException("value");
                }
                _value = value;
            }
        }
    }

    public class VCDSwitchProperty : VCDPropertyInterface
    {
        public bool Switch { get; set; }
    }

    public class VCDMapStringsProperty : VCDPropertyInterface
    {
        public List<string> Strings { get; private set; }
        public int Default { get; private set; }
        public string String { get; set; }
    }

    /// <summary>
    /// The one-push focus button: a push runs the camera's focus search, which on the stand-in's
    /// flat image settles on the focus default.
    /// </summary>
    public class VCDButtonProperty : VCDPropertyInterface
    {
        private readonly VCDRangeProperty _focus;

        internal VCDButtonProperty(VCDRangeProperty focus)
        {
            _focus = focus;
        }

        public void Push()
        {
            _focus.Value = _focus.Default;
        }
    }

    /// <summary>
    /// The device's VCD items, looked up by item, element and interface name.
    /// </summary>
    public class VCDPropertyItems
    {
        private readonly Dictionary<string, VCDPropertyInterface> _items = new Dictionary<string, VCDPropertyInterface>();

        internal VCDPropertyItems()
        {
            Add(VCDIDs.VCDID_Hue, new VCDRangeProperty(-180, 180, 0));
            Add(VCDIDs.VCDID_Saturation, new VCDRangeProperty(0, 255, 64));
            Add(VCDIDs.VCDID_WhiteBalance, new VCDRangeProperty(0, 255, 128));
            Add(VCDIDs.VCDID_Gain, new VCDRangeProperty(0, 1023, 16));
            VCDRangeProperty focus = new VCDRangeProperty(0, 1000, 500);
            Add(VCDIDs.VCDID_Focus, focus);
            _items[VCDIDs.VCDID_Focus + "/" + VCDIDs.VCDElement_OnePush + "/" + VCDIDs.VCDInterface_Button] = new VCDButtonProperty(focus);
        }

        private void Add(string id, VCDRangeProperty range)
        {
            _items[id + "/" + VCDIDs.VCDElement_Value + "/" + VCDIDs.VCDInterface_Range] = range;
        }

        /// <summary>
        /// The range items by name, for the property dialog.
        /// </summary>
        internal IEnumerable<KeyValuePair<string, VCDRangeProperty>> Ranges
        {
            get
            {
                foreach (KeyValuePair<string, VCDPropertyInterface> item in _items)
                {
                    if (item.Value is VCDRangeProperty)
                    {
                        yield return new KeyValuePair<string, VCDRangeProperty>(item.Key.Split('/')[0], (VCDRangeProperty)item.Value);
                    }
                }
            }
        }

        /// <summary>
        /// Gives null when the device has no such item.
        /// </summary>
        public VCDPropertyInterface FindInterface(string itemId, string elementId, string interfaceId)
        {
            VCDPropertyInterface found;
            _items.TryGetValue(itemId + "/" + elementId + "/" + interfaceId, out found);
            return found;
        }
    }
}
