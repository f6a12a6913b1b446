/*
 * Three named integer values, numbered 0, 1 and 2 in declared order.
 */
namespace DanteStageboxGUI
{
    enum BookmarkOptionsDatabaseEditor : int
    {
        OwnAll,
        TakeAll,
        ReleaseAll
    }
}
