/*
 * Publishes the bank-name text of one twelve-position page of a named layer as a read-only
 * assigner function. Each instance finds the layer by name, sends either its short text
 * (UncheckMethod) or its long text (PrintStub), and then listens for layer changes. It resends
 * only when a changed range overlaps its own page. ResolveTreeNode creates one instance for each
 * page without keeping any reference to them.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.AssignerLib;
using PRIRORA.Severity;

namespace GraphicsAssigner
{
	public class MemoryDictionary : PRIRORA.AssignerLib.AssignerFunction
	{
		private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("BankNameFunction");
		private const int ConnectorsPerPage = 12;

		/// <summary>
		/// Pages are numbered from 1, so a pageCount of 0 or less creates nothing.
		/// </summary>
		public static void ResolveTreeNode (string layerName, int pageCount, bool useShortLabels = false)
		{
			for (int i = 1;
			     i <= pageCount;
			     i++) {
				new MemoryDictionary (layerName, i, useShortLabels);
			}
		}

		private readonly TeltanexEventArgs layer;
		private readonly int page;
		private readonly bool useShortLabels;

		public MemoryDictionary (string layerName, int page, bool useShortLabels)
			: base (layerName + ".BankName", AssignerRegularity.ConnectorPage, 0, page)
		{
			this.page = page;
			layer = DeviceServerLayout.Instance.DeployStore (layerName);
			this.useShortLabels = useShortLabels;
			// When the layer cannot be found, no text is sent and no change handler is attached;
			// only an error is traced.
			if (layer != null) {
				SendToDisplays (new TextValueEventArgs (this.useShortLabels
					? layer.UncheckMethod (this.page)
					: layer.PrintStub (this.page)));
				layer.handlerDisposed += HandleLayerChanged;
			}
			else {
				traceSource.TraceEvent (System.Diagnostics.TraceEventType.Error, 0, "Could not find layer {0}.", layerName);
			}
		}
		/// <summary>
		/// Refreshes when the change overlaps this page; a negative end is taken as open-ended,
		/// e.g. page 2 covers positions 12 to 23.
		/// </summary>
		private void HandleLayerChanged (int changedFrom, int changedTo)
		{
			// The page number is 1-based here, so page 1 covers positions 0 to 11, with toIndex
			// exclusive.
			int fromIndex = (page - 1) * ConnectorsPerPage;
			int toIndex = fromIndex + ConnectorsPerPage;
			if (changedFrom < toIndex && (changedTo < 0 || changedTo >= fromIndex)) {
				SendToDisplays (new TextValueEventArgs (useShortLabels
					? layer.UncheckMethod (page)
					: layer.PrintStub (page)));
			}
		}
		/// <summary>
		/// Incoming values are ignored, so the function only outputs text.
		/// </summary>
		protected override void Input (ValueEventArgs e)
		{}
	}
}
