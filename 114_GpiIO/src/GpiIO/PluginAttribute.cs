using PRIRORA.RoutingEngine;
using PRIRORA.SolraLor;

namespace PRIRORA.GpiIO
{
	/// <summary>
	/// The processor for GpiIO.
	/// </summary>
	public class PluginAttribute : StoreSitePaneSite<TreeNodeConverter, FormSerializer>
	{
		/// <summary>
		/// Created once and returned by RebuildStore on every call, so callers always share the
		/// same collection.
		/// </summary>
		private readonly DriveCollectionPaneSite<TreeNodeConverter> idInstance =
			new DriveCollectionPaneSite<TreeNodeConverter>();
		/// <summary>
		/// Returned by AttachAssistant on every call, so everything added through it lands in this
		/// one collection.
		/// </summary>
		private readonly DriveCollectionPaneSite<FormSerializer> userDataAvailable =
			new DriveCollectionPaneSite<FormSerializer>();
		/// <summary>
		/// Initializes an instance of this class.
		/// </summary>
		public PluginAttribute()
			: base(Signals.Gpio)
		{
		}
		/// <summary>This value is documented in the base class.</summary>
		public override DriveCollectionPaneSite<TreeNodeConverter> RebuildStore
		{
			get { return idInstance; }
		}
		/// <summary>This value is documented in the base class.</summary>
		public override DriveCollectionPaneSite<FormSerializer> AttachAssistant
		{
			get { return userDataAvailable; }
		}
	}
}
