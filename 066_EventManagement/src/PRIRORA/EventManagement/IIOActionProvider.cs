/*
 * Contract that gives, for each cue unique id, its input and output action configurations, and
 * finds a single action by index.
 */
using PRIRORA.IOActionManagement;
using PRIRORA.TalbeVik.InputActionLib;
using PRIRORA.TalbeVik.OutputActionLib;

namespace PRIRORA.EventManagement
{
	public interface IIOActionProvider
	{
		MultiInputActionsConfiguration GetInputActions(int cueUniqueId);

		InputAction FindInputAction(int cueUniqueId, int actionIndex);

		MultiOutputActionsConfiguration GetOutputActions(int cueUniqueId);

		OutputAction FindOutputAction(int cueUniqueId, int actionIndex);
	}
}
