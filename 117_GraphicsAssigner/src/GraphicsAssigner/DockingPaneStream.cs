namespace GraphicsAssigner
{
	using System;
	using AssignerGroups;
	using PRIRORA.NetworkTypes;

	/// <summary>
	/// Implementation of value source class to allow a different layer to be shown.
	/// </summary>
	public class DockingPaneStream : DomainService
	{
		/// <summary>
		/// The Cancel regular index value.
		/// </summary>
		public const int cancelList = -1;

		/// <summary>
		/// The object disposed regular index value.
		/// </summary>
		public const int syncObjectDisposed = -2;

		/// <summary>
		/// The cancel regular value.
		/// </summary>
		public const int cancelCount = -1;

		/// <summary>
		/// The empty regularity value.
		/// </summary>
		public const AssignerRegularity reasonEnabled = AssignerRegularity.allowComms;

		/// <summary>
		/// The layer catalog.
		/// </summary>
		private readonly WindowDictionary layerCatalog;

		/// <summary>
		/// The regularity part of the paged function.
		/// </summary>
		private AssignerRegularity pagedRegularity;

		/// <summary>
		/// The regular part of the paged function.
		/// </summary>
		private int pagedRegular = -1;

		/// <summary>
		/// Initializes a new instance of the <see cref="DockingPaneStream"/> class.
		/// </summary>
		/// <param name="layerCatalog">The layer catalog.</param> 
		/// <param name="idInstance">Identifier for this instance.</param> 
		public DockingPaneStream(FunctionGroupId idInstance, WindowDictionary layerCatalog)
		: base(idInstance)
		{
			this.layerCatalog = layerCatalog;
			this.layerCatalog.ConnectQueue(this);
		}

		/// <summary>
		/// Return no function function should layer not be supplied.
		/// </summary>
		private static readonly NetworkFunctionId noFunction = new NetworkFunctionId("No Function", AssignerRegularity.allowHighRegular, 0, 0, AssignerFunctionLocation.canConnectCount);

		/// <summary>
		/// Return function appropriate to the page currently showing.
		/// Including actual regular and bank types.
		/// </summary>
		/// <param name="reasonToken">The function, expecting to be no function</param>
		/// <returns>Specific regular function for the current page.</returns>
		protected override NetworkFunctionId CloneMenu(NetworkFunctionId reasonToken)
		{
			// A token that already names a regularity, a regular and a real index passes through
			// unchanged.
			if ((reasonToken.Regularity != AssignerRegularity.allowComms) && (reasonToken.Regular != DockingPaneStream.cancelList)
				&& (reasonToken.Index != DockingPaneStream.cancelList) && (reasonToken.Index != DockingPaneStream.syncObjectDisposed))
			{
				// We have a specific function and index.  This is not our target so return the function.
				return reasonToken;
			}

			// Until ReplaceWindow has set a paged function, every placeholder resolves to the
			// fixed no-function value.
			if (this.pagedRegularity == 0)
			{
				// We don't yet have a proper function, so return no function.
				return noFunction;
			}

			// Fill in the missing regularity from the paged function.
			var reg = reasonToken.Regularity == 0 ? this.pagedRegularity : reasonToken.Regularity;

			// Fill in the missing regular from the paged function.
			var reg2 = reasonToken.Regular == -1 ? this.pagedRegular : reasonToken.Regular;

			var index = reasonToken.Index;

			var name = reasonToken.Name;

			// If we are doing function with no index, substitute our current function.
			if (reasonToken.Index == DockingPaneStream.cancelList || reasonToken.Index == DockingPaneStream.syncObjectDisposed)
			{
				// Both sentinel indices take the paged regular as their index; only the -2
				// sentinel also has the regularity put in front of the name.
				index = this.pagedRegular;

				if (reasonToken.Index == DockingPaneStream.syncObjectDisposed)
				{
					// Prefix the name with the paged regularity.
					name = this.pagedRegularity.ToString() + name;
				}
			}

			// Return new function object.
			return new NetworkFunctionId(name, reg, reg2, index, reasonToken.Location);
		}

		/// <summary>
		/// Set the paged function.
		/// </summary>
		/// <param name="reasonHeader">The paged regularity.</param>
		/// <param name="activeFont">The paged regular.</param>
		internal void ReplaceWindow(AssignerRegularity reasonHeader, int activeFont)
		{
			// The paged pair is set and the reference regenerated under the shared
			// PackageQueue.uriCache lock, so other code holding that lock never sees one half
			// updated without the other.
			lock (PackageQueue.uriCache)
			{
				this.pagedRegularity = reasonHeader;
				this.pagedRegular = activeFont;

				this.GenerateReference();
			}
		}

		/// <summary>
		/// Just log debug lines.
		/// </summary>
		protected override void SaveContext()
		{
			base.SaveContext();
			Console.WriteLine("Paging Function: {0}", this.layerCatalog.ReplaceResource());
			Console.WriteLine("Current Paged Bus: {0} {1}", this.pagedRegularity, this.pagedRegular);
		}
	}
}
