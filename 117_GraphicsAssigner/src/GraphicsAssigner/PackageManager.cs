namespace GraphicsAssigner
{
	using System.Linq;
	using Project;
	using AssignerGroups;
	using PRIRORA.NetworkTypes;

	/// <summary>
	/// Shows the appDesignerPage output while a different tile is being queried, and the normal
	/// output otherwise.
	/// </summary>
	public class PackageManager : StoreSerializer
	{
		/// <summary>
		/// the tile id of this output
		/// </summary>
		private readonly int originalHandle;

		/// <summary>
		/// whether another tile is being queried or not
		/// </summary>
		private bool optionsFile;

		/// <summary>
		/// the output to use while another tile is being queried
		/// </summary>
		private readonly string appDesignerPage;

		/// <summary>
		/// Initializes a new instance of the PackageManager class
		/// </summary>
		/// <param name="bcFilename">
		/// the bc file name
		/// </param>
		/// <param name="functionLocation">
		/// the function location
		/// </param>
		/// <param name="idTypeName">
		/// the id type name
		/// </param>
		/// <param name="outputFilename">
		/// the output filename
		/// </param>
		/// <param name="deviceId">
		/// the device id
		/// </param>
		/// <param name="outputValue">
		/// the output value
		/// </param>
		/// <param name="guid">
		/// the guid
		/// </param>
		/// <param name="outputUsed">
		/// whether or not the output is used
		/// </param>
		/// <param name="querier">
		/// the querier
		/// </param>
		public PackageManager(string bcFilename, AssignerRegularity functionLocation, string idTypeName, string outputFilename, int deviceId, int outputValue, string guid, bool outputUsed, ToolbarSet querier)
			: base(bcFilename, functionLocation, idTypeName, deviceId, guid, outputUsed)
		{
			// unpack the other parameters
			this.appDesignerPage = outputFilename;
			// This value is compared with the queried tile id to decide whether this tile is the
			// one being queried.
			this.originalHandle = outputValue;
			querier.OnQueryEvent += this.ProcessStream;
			querier.OnUnQueryEvent += this.TriggerContextAndReset;
		}

		/// <summary>
		/// Handle the end of a query
		/// </summary>
		private void TriggerContextAndReset()
		{
			this.optionsFile = false;
			this.ConnectAggregatePane();
		}

		/// <summary>
		/// The query message delivered when there is a change
		/// </summary>
		/// <param name="queryArgs">
		/// The query message
		/// </param>
		private void ProcessStream(ResourceSettings queryArgs)
		{
			// When OrderDisk is false the query is treated as inactive, so the normal output comes
			// back.
			if (!queryArgs.OrderDisk)
			{
				this.optionsFile = false;
				this.ConnectAggregatePane();
			}
			else
			{
				// True while any other tile is queried. Example: originalHandle 3 and
				// QueriedTileId 5 give true; 3 and 3 give false.
				bool showKeypad = this.originalHandle != queryArgs.QueriedTileId;
				// Signals only when the flag actually changes, so repeated query messages for the
				// same tile cause no reassignment.
				if (this.optionsFile != showKeypad)
				{
					this.optionsFile = showKeypad;
					this.ConnectAggregatePane();
				}
			}
		}

		/// <summary>
		/// copy the member variable state from our thread safe struct
		/// </summary>
		protected override void PositionAnEditor()
		{
			// The base call runs first; this override then replaces OriginalStrip in the state the
			// base prepared.
			base.PositionAnEditor();

			lock (this.handlerSet)
			{
				this.activeOptions.OriginalStrip = this.optionsFile
			                              ? this.appDesignerPage
			                              : this.OptionsBeforeUpdate;
			}
		}
	}
}
