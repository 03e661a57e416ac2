using System.Runtime.InteropServices;

namespace AdlamOffice
{
    // Excel's application events, dispatch only; the add-in listens to SheetChange.
    [ComImport]
    [Guid("00024413-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface ExcelAppEvents
    {
        [DispId(0x61C)]
        void SheetChange([MarshalAs(UnmanagedType.IDispatch)] object Sh, [MarshalAs(UnmanagedType.IDispatch)] object Target);
    }
}
