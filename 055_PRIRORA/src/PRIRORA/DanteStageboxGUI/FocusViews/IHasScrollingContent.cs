/*
 * Declares a contract that requires implementers to expose a ListBox through the GetListBox
 * property.
 */
namespace PRIRORA.DanteStageboxGUI.FocusViews {
    public interface IHasScrollingContent {
        System.Windows.Controls.ListBox GetListBox { get; }
    }
}
