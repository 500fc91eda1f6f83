// COM interop declaration for Internet Explorer (shdocvw.dll / ieframe.dll), standing in for the
// SHDocVw interop assembly that a type library import would produce. Only the members PhotobookPage
// calls are declared. IWebBrowser2 IID, its dispids (Visible 402, Navigate2 500) and the
// InternetExplorer coclass CLSID are the public values from the Windows SDK (exdisp.idl).
using System.Runtime.InteropServices;

namespace SHDocVw
{
    /// <summary>
    /// IWebBrowser2 (dual interface), called late-bound through IDispatch by dispid.
    /// CoClass lets callers write "new InternetExplorer()" as with the imported assembly.
    /// </summary>
    [ComImport]
    [Guid("D30C1661-CDAF-11D0-8A3E-00C04FC9E26E")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [CoClass(typeof(InternetExplorerClass))]
    public interface InternetExplorer
    {
        [DispId(402)]
        bool Visible { get; set; }

        [DispId(500)]
        void Navigate2([In] ref object URL, [In] ref object Flags, [In] ref object TargetFrameName, [In] ref object PostData, [In] ref object Headers);
    }

    /// <summary>
    /// InternetExplorer coclass (out-of-process Internet Explorer application object)
    /// </summary>
    [ComImport]
    [Guid("0002DF01-0000-0000-C000-000000000046")]
    [ClassInterface(ClassInterfaceType.None)]
    public class InternetExplorerClass
    {
    }
}
