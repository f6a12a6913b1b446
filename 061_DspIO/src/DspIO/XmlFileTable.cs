/*
 * Declares lookups that return arrays of input and output sources for two integer arguments.
 */
namespace DspIO
{
	public interface XmlFileTable
	{
		AssistantEventArgs[] SearchPartition(int nextPropStore, int syncObjectCache);

		ActionProvider[] DeployIcon(int nextPropStore, int syncObjectCache);
	}
}
