/*
 * Two adapter classes bind a control to one numbered slot of an owning object. Each constructor
 * registers the new instance with that owner under the given number through JoinBitmap. Each
 * override then passes the value it receives, a string for ActionDictionary and a bool for
 * EmulatorType, to the owner's InsertComponent under the same number.
 */
using PRIRORA.PriroraRugOsc;
using PRIRORA.NetworkTypes;
using PRIRORA.AudioEngine;
using PRIRORA.CmdInterp;
using PRIRORA.AudioServer.EffectsRackLib;
using PathTable = PRIRORA.NetworkTypes.RoutingAssignerArgs.RoutingPoint;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.AssignerLib;
using PRIRORA.Routing.Remote;
using PRIRORA.AudioEngine.Router;
using PRIRORA.AudioEngine.Router.Components;


namespace AudioServer
{
	internal class ActionDictionary : ConfigList
	{
		private readonly int syncObjectCount;
		private readonly DatabaseAttribute lastContainer;

		public ActionDictionary(DatabaseAttribute queryHeader, int currentKeywords, PRIRORA.NetworkTypes.ControlId firstUserData)
			: base(firstUserData)
		{
			lastContainer = queryHeader;
			syncObjectCount = currentKeywords;
			// Both fields are set before registering, so any callback made during JoinBitmap
			// already sees the owner and number assigned.
			queryHeader.JoinBitmap(currentKeywords, this);
		}

		protected override void CheckFile(string queryHeader)
		{
			lastContainer.InsertComponent(syncObjectCount, queryHeader);
		}
	}

	internal class EmulatorType : ToolboxInvoker
	{
		private readonly int syncObjectCount;
		private readonly ImageScope versionHeader;

		/// <summary>
		/// timerMap is only passed on to the base constructor; this class does not read it.
		/// </summary>
		public EmulatorType(ImageScope queryHeader, int currentKeywords, PRIRORA.NetworkTypes.ControlId firstUserData, bool timerMap = false)
			: base(firstUserData, timerMap)
		{
			versionHeader = queryHeader;
			syncObjectCount = currentKeywords;
			queryHeader.JoinBitmap(currentKeywords, this);
		}
		protected override void QuoteStub(bool queryHeader)
		{
			versionHeader.InsertComponent(syncObjectCount, queryHeader);
		}
	}
}
