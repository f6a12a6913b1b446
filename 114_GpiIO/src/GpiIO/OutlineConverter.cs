using PRIRORA.RoutingEngine;
using PRIRORA.SolraLor;

namespace PRIRORA.GpiIO
{
	/// <summary>
	/// Holds the GPI sources and destinations.
	/// </summary>
	public class OutlineConverter : DockingPaneDictionaryAspectToken<TreeNodeSerializer, EditorConverter>
	{
		/// <summary>
		/// Sources and destinations live in separate tables, both tied to the GPI signal type.
		/// </summary>
		public OutlineConverter()
			: base(Signals.Gpiio) { }

		private readonly ProcessServiceAspectToken<TreeNodeSerializer>
			sources = new ProcessServiceAspectToken<TreeNodeSerializer>();

		/// <summary>
		/// Gets the GPI sources.
		/// </summary>
		public override ProcessServiceAspectToken<TreeNodeSerializer> SortPlugin
		{ get { return sources; } }

		/// <summary>
		/// Exposed through UncheckAction and looked up by GroupOptions when routing.
		/// </summary>
		private readonly ProcessServiceAspectToken<EditorConverter>
			destinations = new ProcessServiceAspectToken<EditorConverter>();

		/// <summary>
		/// Gets the GPI destinations.
		/// </summary>
		public override ProcessServiceAspectToken<EditorConverter> UncheckAction
		{ get { return destinations; } }
	}
}
