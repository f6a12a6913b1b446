/*
 * Abstract command level for one event's modules: it stores an index and a unique id, and requires
 * subclasses to expose the module collection through DisconnectPage.
 */
using PRIRORA.CmdInterp;
using PRIRORA.EventManagement;

namespace PRIRORA.EventManagement
{
	abstract class FileDictionaryEditorSerializer<TModule, TType> : CmdLevel where TModule : EventModule<TType>
	{
		private readonly int index;
		private readonly int uniqueId;

		internal FileDictionaryEditorSerializer(string name, string help, int index, int uniqueId)
			: base(name, help)
		{
			this.index = index;
			this.uniqueId = uniqueId;
		}

		protected abstract BuilderProviderEditorSerializer<TType, TModule> DisconnectPage { get; }
	}
}
