/*
 * Three-valued enum with no behaviour attached to its members here.
 */
namespace DanteStageboxGUI
{
    internal enum StreamSetDirectoryManager
    {
        OwnAll,
        TakeAll,
        ReleaseAll
    }
}
