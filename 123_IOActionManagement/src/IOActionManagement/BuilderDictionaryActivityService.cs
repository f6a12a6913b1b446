/*
 * Narrows the generic action registry to output actions and adds only a protected constructor.
 */
using PRIRORA.TalbeVik.OutputActionLib;

namespace IOActionManagement
{
    internal abstract class BuilderDictionaryActivityService<TAction>
	: AspectEditorActivityService<TAction>
	where TAction : OutputAction
    {
	protected BuilderDictionaryActivityService()
	{

	}
    }
}
