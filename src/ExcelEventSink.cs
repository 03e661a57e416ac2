using System.Runtime.InteropServices;

namespace AdlamOffice
{
    // Receives Excel's application events and hands cell changes to the ExcelFeatures.
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    public class ExcelEventSink : ExcelAppEvents
    {
        private readonly ExcelFeatures features;

        public ExcelEventSink(ExcelFeatures features)
        {
            this.features = features;
        }

        public void SheetChange(object Sh, object Target)
        {
            features.OnSheetChange(Target);
        }
    }
}
