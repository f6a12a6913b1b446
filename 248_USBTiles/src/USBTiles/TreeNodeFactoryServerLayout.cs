/*
 * Abstract base for controls driven by PrintWindow step calls. The constructor registers the
 * control as the PrintStub of the given AddinQueueServerLayout, and PrintWindow does nothing
 * unless overridden.
 */
namespace USBTiles
{
	#region library
	using PRIRORA.AssignerLib;
	using PRIRORA.NetworkTypes;
	#endregion

	public abstract class TreeNodeFactoryServerLayout : AssignerControl, StubTypeServerLayout
	{
		#region constructors
		protected TreeNodeFactoryServerLayout(string nextPropStore, PRIRORA.NetworkTypes.AssignerRegularity syncObjectCache, int activeManager, int wrapperDisposed, AddinQueueServerLayout firstName)
			: base(nextPropStore, syncObjectCache, activeManager, wrapperDisposed)
		{
			this.messageCount = firstName;
			// A null AddinQueueServerLayout leaves the control unregistered, without throwing.
			if (this.messageCount == null) return;
			this.messageCount.PrintStub = this;
		}
		#endregion

		#region implementation StubTypeServerLayout
		public virtual void PrintWindow(int nextPropStore) { }
		#endregion

		#region data
		protected readonly AddinQueueServerLayout messageCount;
		#endregion
	}
}
