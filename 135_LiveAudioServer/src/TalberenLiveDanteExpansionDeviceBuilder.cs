/*
 * Off a console, builds the Dante expansion device driver from settings named by
 * DatabaseContextRegistryTree.urlList and assigns its domain's address to the "DDR" group. On a
 * console, or when pretending to be on one, the constructor does nothing.
 */
using System;
using System.ComponentModel.Composition;
using PRIRORA.IODevice;
using PRIRORA.LiveDanteExpansion.Driver;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Groups;
using PRIRORA.UtilsLib;

namespace LiveAudioServer
{
	using Classification = PRIRORA.NetworkTypes.IODevice.Classification;

	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export (typeof(SymbolContextStubLoader))]
	internal sealed class TalberenLiveDanteExpansionDeviceBuilder : SymbolContextStubLoader
	{
		[ImportingConstructor] private TalberenLiveDanteExpansionDeviceBuilder
		(
			IBuildsDeviceDriversFromSettings deviceDriverBuilder,
			LiveDanteExpansionDeviceClassification
				classification,
			DomainsManager domainsManager
		)
		{
			// TestStream is true only when neither IsOnAConsole nor PretendOnAConsole is set.
			if (!DatabaseContextRegistryTree.TestStream)
			{
				return;
			}
			// A null driver throws ApplicationException, which fails construction of this shared
			// part.
			var danteDeviceDriver=deviceDriverBuilder.BuildDeviceDriverFromSettings(CreateDeviceSettings(classification));
			if(danteDeviceDriver==null)
				throw new ApplicationException("Failed to create Live Dante Expansion driver on TALBEREN");
			var address=((Domain)((ContextLayoutRegistryTree)danteDeviceDriver).TestComponentAndTestStream).Address;
			domainsManager.AssignToGroup(address,new GroupingID(GroupName));
		}

		private static PRIRORA.NetworkTypes.IODevice.DeviceSettings CreateDeviceSettings(LiveDanteExpansionDeviceClassification classification)
		{
			return new PRIRORA.NetworkTypes.IODevice.DeviceSettings()
			{
				Classification = (Classification) classification,
				Name=DatabaseContextRegistryTree.urlList,
				WasAutodetected = false
			};
		}

		/// <summary>
		/// The device name variable header
		/// </summary>
		public	const	string
			GroupName
			=
				"DDR";
	}
}
