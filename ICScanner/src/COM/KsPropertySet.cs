/*
 * Wraps calls on a COM IKSPropertySet. A support probe reports only whether the query threw.
 * Generic Get and Set box a struct and pass it, with its marshalled size, as both instance and
 * property data. Get then reads the result back from that same box. Callers supply the property
 * set GUID and item id.
 */
using System;
using System.Runtime.InteropServices;

// imports MS PropertySet

namespace ICScanner.COM
{
    static class KsPropertySet
    {
        /// <summary>
        /// Returns false on any exception. The support flags from the query are discarded, so true
        /// means only that the call completed.
        /// </summary>
        public static bool IsPropertySetSupported(COM.IKSPropertySet ps, Guid pset, int id)
        {
            UInt32 typeSupport;
            try
            {
                ps.QuerySupported(ref pset, id, out typeSupport);
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        public static int Get<TStruct>(COM.IKSPropertySet ps, Guid guid, int id, ref TStruct buffer)
        {
            Int32 size = Marshal.SizeOf(buffer);
            Object obj = buffer;
            int retVal;
            ps.Get(ref guid, id, obj, size, obj, size, out retVal);
            buffer = (TStruct)obj;
            return retVal;
        }

        public static TStruct Get<TStruct>(COM.IKSPropertySet ps, Guid guid, int id)
        {
            TStruct struc = default(TStruct);
            Int32 size = Marshal.SizeOf(struc);
            Object obj = struc;
            int retVal;
            ps.Get(ref guid, id, obj, size, obj, size, out retVal);
            char[] struct2 = new char[size / 2];
            ps.Get(ref guid, id, struct2, size, struct2, size, out retVal);
            struc = (TStruct)obj;
            return struc;
        }

        public static void Set<TStruct>(COM.IKSPropertySet ps, Guid guid, int id, TStruct buffer)
        {
            Int32 size = Marshal.SizeOf(buffer);
            Object obj = buffer;
            ps.Set(ref guid, id, obj, size, obj, size);
        }
    }
}
