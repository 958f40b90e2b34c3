/*
 * Declares a COM interface, imported through IUnknown, that extends IAcSmPersist with two calls:
 * one returns a type name as a BSTR marshalled to a string, the other returns an AcSmDatabase
 * interface pointer.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace ACSMCOMPONENTS24Lib
{
    [Guid("50348BBF-D25A-4D6B-96AD-325E35219313")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [ComImport]
    [TypeIdentifier]
    public interface IAcSmComponent : IAcSmPersist
    {
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetTypeName();

        [return: MarshalAs(UnmanagedType.Interface)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        AcSmDatabase GetDatabase();
    }
}
