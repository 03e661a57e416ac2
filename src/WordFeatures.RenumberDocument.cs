/*
 * Runs RenumberFrom from the active document's first paragraph with screen redraw off, returning
 * zero when no document is open.
 */
namespace AdlamOffice {
    public partial class WordFeatures {
        public int RenumberDocument() {
            dynamic doc = ActiveDocOrNull();
            if (doc == null) return 0;
            bool undo = BeginUndo("ADLaM Renumber");
            try {
                app.ScreenUpdating = false;
                return RenumberFrom(doc.Paragraphs.First, true);
            } finally {
                // Being in finally, redraw resumes and EndUndo runs even when RenumberFrom throws.
                app.ScreenUpdating = true;
                EndUndo(undo);
            }
        }
    }
}
