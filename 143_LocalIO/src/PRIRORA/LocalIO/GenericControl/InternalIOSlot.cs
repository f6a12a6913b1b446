namespace PRIRORA.LocalIO.GenericControl
{
	using System;
	using System.ComponentModel.Composition;
	using System.Linq;
	using PRIRORA.ConsoleRouting;
	using PRIRORA.ConsoleRouting.RemoteClientSupport;
	using PRIRORA.IOCard;
	using PRIRORA.RouterCard;
	using PRIRORA.UtilsLib;
	using PRIRORA.UtilsLib.Platform.Composition;

	/// <summary>Class that represents an internal Router card and contains helps to create controllers</summary>
	[Export(typeof(IServerBootstrapComponent))]
	internal class InternalIOSlot : ServerBootstrapComponent
	{
		/// <summary> Constructor for the class. </summary>
		/// <param name="internalIODriver">The I/O driver</param>
		[ImportingConstructor]
		private InternalIOSlot(InternalIODriver internalIODriver)
		{
			// Every hosted router card gets its own set of controllers and routing name server,
			// keyed by its card number.
			foreach (var host in internalIODriver.RouterCardHosts)
			{
				InitializeControllers(host);
				BuildNetworkClientSlaves(host);
			}
		}

		/// <summary> Build all the controllers for this model 
		/// Create controllers for each individual element 
		/// and add them to the dictionary where they are indexed by their path </summary>
		/// <param name="routerCardHost">the router card host</param>
		private static void InitializeControllers(RouterCardHost routerCardHost)
		{
			PriroraAssert.Assert(routerCardHost != null, "routerCardHost is null");
			var routerCard = routerCardHost.RouterCard;
			CardDriver cardDriver;
			try
			{
				// Only the first hosted I/O card is used; if there is none, the assert reports it
				// and the exception still propagates, stopping bootstrap.
				cardDriver = routerCard.HostedIOCards[0];
			}
			catch (Exception)
			{
				PriroraAssert.Assert(false, "Internal I/O router card has no I/O card");
				throw;
			}
			var cardNo = routerCardHost.CardNumber;
			// These objects are not kept here; they live on through the event handlers and
			// registrations made in their constructors.
			new CardPresenceChecker(cardNo, cardDriver);
			new FirmwareVersionHeaderFunction(cardNo, cardDriver);
			new AdcControlSlots(cardDriver, cardNo);
			new IOSettingsAssignerFunction(cardNo, routerCard);
			new IOMicSlotSettingsAssignerFunction(cardNo, routerCard);
			new MultiDacGainFunction(routerCard, cardNo);
			new ClearAttentionLedsHost(routerCard, cardNo);
		}

		/// <summary> Build the net slaves </summary>
		/// <param name="routerCardHost">The route card host</param>
		private static void BuildNetworkClientSlaves(RouterCardHost routerCardHost)
		{
			PriroraAssert.Assert(routerCardHost != null, "routerCardHost is null");
			var internalContext = new InternalIOContext(routerCardHost.CardNumber);
			 
			var dspIoSources = routerCardHost.ConnectorDspIORange.InputComponentDomainsByDspSource.Keys.ToArray();
			var dspIoDests = routerCardHost.ConnectorDspIORange.OutputComponentDomainsByDspDest.Keys.ToArray();

			// Route point numbers start at 1 and follow key order, so they must agree with the
			// indices registered below.
			var dspSourcePaths = dspIoSources.Select((dspSource, index) => NamedRoutePoint.BuildFromRoutable(dspSource, index + 1));
			var dspDestPaths = dspIoDests.Select((dspDest, index) => NamedRoutePoint.BuildFromRoutable(dspDest, index + 1)); 
			var ioDevice = new RoutedDomainNamesServer(internalContext, dspSourcePaths, dspDestPaths, null);

			// The counter restarts at 1 for destinations, so source and destination numbers
			// overlap and are only unique within their own direction.
			var index1 = 1;
			foreach (var dspIoSource in dspIoSources)
			{
				ioDevice.RegisterRoutingSource(dspIoSource, index1++);
			}

			index1 = 1;
			foreach (var dspIoDest in dspIoDests)
			{
				ioDevice.RegisterRoutingDest(dspIoDest, index1++);
			}
		}
	}
}
