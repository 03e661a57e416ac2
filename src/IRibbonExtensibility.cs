using System.Runtime.InteropServices;

namespace AdlamOffice
{
    // The host asks the add-in for its ribbon XML through this, as Office declares it.
    [ComImport]
    [Guid("000C0396-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IRibbonExtensibility
    {
        [DispId(1)]
        string GetCustomUI(string RibbonID);
    }
}
