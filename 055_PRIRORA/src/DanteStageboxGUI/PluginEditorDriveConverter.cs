/*
 * Defines an enumeration with exactly three values: OwnAll, TakeAll and ReleaseAll.
 */
namespace DanteStageboxGUI {
    enum PluginEditorDriveConverter {
        OwnAll,
        TakeAll,
        ReleaseAll
    }
}
