/*
 * Declares the entry points of one native module as static P/Invoke methods for service reference
 * counting, rights queries and removal, license requests and stream access. Each uses stdcall and
 * has the marshaler record the native last error, so a caller that gets a failure result can throw
 * Win32Exception and carry that error code. Callers in this document treat a nonzero int result as
 * success. Strings are passed as null-terminated UTF-16, and text comes back through a
 * StringBuilder buffer or a BSTR.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace GarteRia.Drm.Pub
{
    internal class RsstpInterop
    {
        /// <summary>
        /// The loader resolves this module on the first call to any method below; if it cannot be
        /// found, that call throws DllNotFoundException.
        /// </summary>
        private const string ModuleName = "wsdrsstp.dll";

        [DllImport(ModuleName, CallingConvention = CallingConvention.StdCall,
           CharSet = CharSet.Unicode, EntryPoint = "WsdResistantService_AddRef", SetLastError = true)]
        internal static extern int ResistantService_AddRef();

        [DllImport(ModuleName, CallingConvention = CallingConvention.StdCall,
            CharSet = CharSet.Unicode, EntryPoint = "WsdResistantService_Release", SetLastError = true)]
        internal static extern int ResistantService_Release();

        [DllImport(ModuleName, CallingConvention = CallingConvention.StdCall,
            EntryPoint = "WsdRights_RemoveAll", SetLastError = true)]
        internal static extern int Rights_RemoveAll();

        [DllImport(ModuleName, CallingConvention = CallingConvention.StdCall,
            CharSet = CharSet.Unicode, EntryPoint = "WsdRights_Remove", SetLastError = true)]
        internal static extern int Rights_Remove([MarshalAs(UnmanagedType.LPWStr)] string contentUri);

        [DllImport(ModuleName, CallingConvention = CallingConvention.StdCall,
            CharSet = CharSet.Unicode, EntryPoint = "WsdRights_IsValid", SetLastError = true)]
        internal static extern int Rights_IsValid([MarshalAs(UnmanagedType.LPWStr)] string contentUri);

        /// <summary>
        /// hideInterval carries a bool as 0 or 1, and the constraints text comes back as a BSTR
        /// that the marshaler converts to a managed string.
        /// </summary>
        [DllImport(ModuleName, CallingConvention = CallingConvention.StdCall,
            CharSet = CharSet.Unicode, EntryPoint = "WsdRights_GetConstraints", SetLastError = true)]
        internal static extern int Rights_GetConstraints(
            [MarshalAs(UnmanagedType.LPWStr)] string contentUri,
            int hideInterval,
            [MarshalAs(UnmanagedType.BStr)] out string constraints);

        /// <summary>
        /// redirectUrl is a buffer the caller allocates and the native side fills. size is passed
        /// as that buffer's capacity in characters, and statusCode receives the HTTP status.
        /// </summary>
        [DllImport(ModuleName, CallingConvention = CallingConvention.StdCall,
            CharSet = CharSet.Unicode, EntryPoint = "WsdLicense_First", SetLastError = true)]
        internal static extern int License_First(
            [MarshalAs(UnmanagedType.LPWStr)] string userAgent,
            [MarshalAs(UnmanagedType.LPWStr)] string rightsIssuer,
            out int statusCode,
            StringBuilder redirectUrl,
            int size
            );

        /// <summary>
        /// Same buffer contract as License_First, but the request targets the license URL.
        /// </summary>
        [DllImport(ModuleName, CallingConvention = CallingConvention.StdCall,
            CharSet = CharSet.Unicode, EntryPoint = "WsdLicense_Final", SetLastError = true)]
        internal static extern int License_Final(
            [MarshalAs(UnmanagedType.LPWStr)] string userAgent,
            [MarshalAs(UnmanagedType.LPWStr)] string licenseUrl,
            out int statusCode,
            StringBuilder redirectUrl,
            int size
            );

        /// <summary>
        /// Returns a raw handle for Stream_ReadAt, Stream_GetData and Stream_Close. Nothing here
        /// wraps the handle, so the caller must close it.
        /// </summary>
        [DllImport(ModuleName, CallingConvention = CallingConvention.StdCall,
            CharSet = CharSet.Unicode, EntryPoint = "WsdStream_Open", SetLastError = true)]
        internal static extern IntPtr Stream_Open([MarshalAs(UnmanagedType.LPWStr)] string urlOrPath);

        [DllImport(ModuleName, CallingConvention = CallingConvention.StdCall,
            EntryPoint = "WsdStream_Close", SetLastError = true)]
        internal static extern void Stream_Close(IntPtr handle);

        [DllImport(ModuleName, CallingConvention = CallingConvention.StdCall,
            EntryPoint = "WsdStream_ReadAt", SetLastError = true)]
        internal static extern int Stream_ReadAt(
            IntPtr handle,
            long position,
            byte[] data,
            int offset,
            int count
            );

        [DllImport(ModuleName, CallingConvention = CallingConvention.StdCall,
            EntryPoint = "WsdStream_GetData", SetLastError = true)]
        internal static extern int Stream_GetData(
            IntPtr handle,
            int entry,
            byte[] data,
            int count,
            int capacity
            );
    }
}
