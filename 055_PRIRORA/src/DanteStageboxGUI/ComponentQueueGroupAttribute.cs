/*
 * Declares three enumeration values that the code here gives no behaviour.
 */
namespace DanteStageboxGUI {
    enum ComponentQueueGroupAttribute {
        OwnAll,
        TakeAll,
        ReleaseAll,
    }
}
