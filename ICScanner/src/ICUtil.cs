/*
 * Writes fixed image enhancement values to the current device through its kernel-streaming
 * property set interface. Nine items of one property set are written in turn, each as a 32-byte
 * sequential struct that carries the value and the manual flag. If the interface is missing,
 * nothing is written, and any failure is swallowed.
 */
using System;
using System.Runtime.InteropServices;
using ICScanner.COM;
using TIS.Imaging;
using System.Windows.Forms;

namespace ICScanner
{
    static class ICUtil
    {
        /// <summary>
        /// Updates the image enhancement of the current device
        /// </summary>
        public static void UpdateColorEnhancement(ICImagingControl ic)
        {
            try
            {
                // Any exception from here on, including a failed write partway through, ends the
                // method silently; items written earlier keep their new values.
                COM.IKSPropertySet propSet = ic.DeviceCurrent.GetInternalInterface<COM.IKSPropertySet>();

                if (propSet != null)
                {
                    // Items 1, 5 and 9 receive 80 and the other six receive -8, all flagged
                    // Manual.
                    COM.KsPropertySet.Set(propSet, new Guid("{8CBCF1C6-53C3-4d79-8EDB-C0646575DAC8}"), 1, new _COLOR_ENHANCE_PROP_S() { Value = 80, Flags = (uint)PropertyFlags.Manual });
                    COM.KsPropertySet.Set(propSet, new Guid("{8CBCF1C6-53C3-4d79-8EDB-C0646575DAC8}"), 2, new _COLOR_ENHANCE_PROP_S() { Value = -8, Flags = (uint)PropertyFlags.Manual });
                    COM.KsPropertySet.Set(propSet, new Guid("{8CBCF1C6-53C3-4d79-8EDB-C0646575DAC8}"), 3, new _COLOR_ENHANCE_PROP_S() { Value = -8, Flags = (uint)PropertyFlags.Manual });
                    COM.KsPropertySet.Set(propSet, new Guid("{8CBCF1C6-53C3-4d79-8EDB-C0646575DAC8}"), 4, new _COLOR_ENHANCE_PROP_S() { Value = -8, Flags = (uint)PropertyFlags.Manual });
                    COM.KsPropertySet.Set(propSet, new Guid("{8CBCF1C6-53C3-4d79-8EDB-C0646575DAC8}"), 5, new _COLOR_ENHANCE_PROP_S() { Value = 80, Flags = (uint)PropertyFlags.Manual });
                    COM.KsPropertySet.Set(propSet, new Guid("{8CBCF1C6-53C3-4d79-8EDB-C0646575DAC8}"), 6, new _COLOR_ENHANCE_PROP_S() { Value = -8, Flags = (uint)PropertyFlags.Manual });
                    COM.KsPropertySet.Set(propSet, new Guid("{8CBCF1C6-53C3-4d79-8EDB-C0646575DAC8}"), 7, new _COLOR_ENHANCE_PROP_S() { Value = -8, Flags = (uint)PropertyFlags.Manual });
                    COM.KsPropertySet.Set(propSet, new Guid("{8CBCF1C6-53C3-4d79-8EDB-C0646575DAC8}"), 8, new _COLOR_ENHANCE_PROP_S() { Value = -8, Flags = (uint)PropertyFlags.Manual });
                    COM.KsPropertySet.Set(propSet, new Guid("{8CBCF1C6-53C3-4d79-8EDB-C0646575DAC8}"), 9, new _COLOR_ENHANCE_PROP_S() { Value = 80, Flags = (uint)PropertyFlags.Manual });
                }
            }
            catch
            {
            }
        }

        
        /// <summary>
        /// Only Manual is used in this class.
        /// </summary>
        enum PropertyFlags:uint
        {
            None=0,
            Auto=0x00000001,
            Manual=0x00000002,
        }

        /// <summary>
        /// Sequential layout: 24 bytes of arrUm, then Value and Flags, giving the 32 bytes that
        /// Marshal.SizeOf returns and Set passes as both data lengths.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        struct _COLOR_ENHANCE_PROP_S
        {
            unsafe public fixed byte arrUm[24];
            public int Value;
            public uint Flags;
        }
    }

}
