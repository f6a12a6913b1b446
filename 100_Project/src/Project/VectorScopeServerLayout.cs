/*
 * Holds a settable PageEditorServerLayout state that starts as activeManager on construction.
 */
namespace Project
{
    public class VectorScopeServerLayout
    {
        public VectorScopeServerLayout()
        {
            State = PageEditorServerLayout.activeManager;
        }

        public PageEditorServerLayout State { get; set; }
    }
}
