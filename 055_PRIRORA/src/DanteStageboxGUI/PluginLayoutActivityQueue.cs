/*
 * Enum whose OwnAll is explicitly zero, making it the default value.
 */
namespace DanteStageboxGUI
{
    internal enum PluginLayoutActivityQueue
    {
        OwnAll = 0,
        /// <summary>
        /// Implicitly numbered: TakeAll is 1, ReleaseAll is 2.
        /// </summary>
        TakeAll,
        ReleaseAll
    }
}
