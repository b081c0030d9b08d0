/*
 * Declares managed views of three COM interfaces, each bound to its native interface ID and called
 * through an IUnknown-based vtable, so that a COM object can be cast or queried for them. All
 * methods use PreserveSig, so the caller receives the HRESULT as an int and must check it, instead
 * of getting an exception.
 */
using System;
using System.Runtime.InteropServices;

namespace outlook2jira
{
    [ComImport()]
    [ComVisible(true)]
    [Guid("79eac9d5-bafa-11ce-8c82-00aa004ba90b")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IWindowForBindingUI
    {
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.I4)]
        int GetWindow([In] ref Guid rguidReason, [In, Out] ref IntPtr phwnd);
    }

    [ComImport()]
    [ComVisible(true)]
    [Guid("79eac9d7-bafa-11ce-8c82-00aa004ba90b")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IHttpSecurity
    {
        /// <summary>
        /// GetWindow is declared again ahead of OnSecurityProblem because COM calls go by vtable
        /// slot, so the member order here must match the native layout.
        /// </summary>
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.I4)]
        int GetWindow([In] ref Guid rguidReason,
                        [In, Out] ref IntPtr phwnd);
        [PreserveSig]
        int OnSecurityProblem([In, MarshalAs(UnmanagedType.U4)] uint dwProblem);
    }


    /// <summary>
    /// Extends the IServiceProvider interface with a funtion
    /// that provides access to services not exposed by the common
    /// language runtime.
    /// </summary>
    [Guid("6D5140C1-7436-11CE-8034-00AA006009FA")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [ComImport]
    public interface UCOMIServiceProvider
    {
        /// <summary>
        /// The service comes back as a raw interface pointer, so the caller must turn it into an
        /// object and release the reference itself.
        /// </summary>
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.I4)]
        int QueryService([In] ref Guid guidService, [In] ref Guid riid, out IntPtr ppvObject);
    }
}
