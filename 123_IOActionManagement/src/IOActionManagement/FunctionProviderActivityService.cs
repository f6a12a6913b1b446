/*
 * Adds an unregister-and-hand-over step to the input action registry. FormatXmlFile with an out
 * parameter takes the registered action's fire handler and then removes the action, or yields null
 * for an unknown id.
 */
using PRIRORA.TalbeVik.InputActionLib;

namespace IOActionManagement
{
    internal abstract class FunctionProviderActivityService<TAction>
        : AspectEditorActivityService<TAction> where TAction : InputAction
    {
	protected FunctionProviderActivityService() : base()
	{

	}

	public void FormatXmlFile(int id, out InputAction.FireHandler fireHandler)
	{
	    InputAction actionBase = CloneWindow(id);

	    if (actionBase == null)
	    {
		fireHandler = null;
		return;
	    }
	    fireHandler = actionBase.GetFireHandler();
	    FormatXmlFile(id);
	}
    }
}
