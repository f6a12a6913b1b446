/*
 * Declares three values, numbered 0, 1 and 2 by declaration order.
 */
namespace DanteStageboxGUI
{

    enum RegistryStack
	{
        OwnAll,
        TakeAll,
        ReleaseAll
	}
}
