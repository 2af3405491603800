/*
 * Declares a COM interface, matched by its GUID and marked as a type identifier for embedded
 * interop, whose one member is the read-only LocalPolicy property, returned as a COM interface at
 * dispatch ID 1.
 */
using System;

namespace NetFwTypeLib
{
    [System.Runtime.InteropServices.ComImport]
    [System.Runtime.InteropServices.Guid("F7898AF5-CAC4-4632-A2EC-DA06E5111AF2")]
    [System.Runtime.InteropServices.TypeIdentifier]
    public interface INetFwMgr
    {
        [System.Runtime.InteropServices.DispId(1)]
        INetFwPolicy LocalPolicy
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)]
            [System.Runtime.InteropServices.DispId(1)]
            get;
        }
    }
}
