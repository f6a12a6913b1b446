/*
 * Defines a three-member enum; its members take the implicit values 0, 1 and 2.
 */
namespace DanteStageboxGUI
{
    enum ConnectionHelper
    {
        OwnAll,
        TakeAll,
        ReleaseAll
    }
}
