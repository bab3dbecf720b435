/*
 * Declares the IKsPropertySet COM interface for interop, so that managed code can read, write and
 * query device properties. Each property is named by a property-set GUID plus a numeric id, and
 * instance and property data pass as raw buffers with explicit byte lengths.
 */
using System;
using System.Runtime.InteropServices;

namespace ICScanner.COM
{
    [ComImport,
        Guid( "31efac30-515c-11d0-a9aa-00aa0061be93" ),
        InterfaceType( ComInterfaceType.InterfaceIsIUnknown )]
    internal interface IKSPropertySet
    {
        void Set( 
            [In] ref Guid PropSet,
            [In, MarshalAs( UnmanagedType.U4 )] int Id,
            [In, MarshalAs( UnmanagedType.AsAny )] object InstanceData,
            [In, MarshalAs( UnmanagedType.U4 )] int InstanceLength,
            [In, MarshalAs( UnmanagedType.AsAny )] object PropertyData,
            [In, MarshalAs( UnmanagedType.U4 )] int DataLength
        );

        /// <summary>
        /// BytesReturned receives how many bytes the device wrote into PropertyData.
        /// </summary>
        void Get(
            [In] ref Guid PropSet,
            [In, MarshalAs( UnmanagedType.U4 )] int Id,
            [In, MarshalAs( UnmanagedType.AsAny )] object InstanceData,
            [In, MarshalAs( UnmanagedType.U4 )] int InstanceLength,
            [Out, MarshalAs( UnmanagedType.AsAny )] object PropertyData,
            [In, MarshalAs( UnmanagedType.U4 )] int DataLength,
            [MarshalAs( UnmanagedType.U4 )] out int BytesReturned
        );

        /// <summary>
        /// TypeSupport receives flags telling whether the property can be read or written.
        /// </summary>
        void QuerySupported(
            [In] ref Guid PropSet,
            [In, MarshalAs( UnmanagedType.U4 )] int Id,
            [MarshalAs( UnmanagedType.U4 )] out uint TypeSupport
        );
    }
}
