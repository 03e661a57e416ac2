using System.Runtime.InteropServices;

namespace AdlamOffice
{
    // The control a ribbon callback is about, handed in by the host.
    [ComImport]
    [Guid("000C0395-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IRibbonControl
    {
        [DispId(1)]
        string Id { get; }
    }
}
