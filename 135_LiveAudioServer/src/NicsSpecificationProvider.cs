using System.ComponentModel.Composition;
using PRIRORA.TempestDante.NetworkConfig;
using PRIRORA.NetworkUtils;
using PRIRORA.UtilsLib;

namespace LiveAudioServer
{
	/// <summary>
	/// The NIC specification provider for 3880
	/// </summary>
	[Export(typeof(IProvidesNicsSpecification))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal sealed class NicsSpecificationProvider :
		IProvidesNicsSpecification
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="NicsSpecificationProvider"/> class.
		/// </summary>
		public NicsSpecificationProvider()
		{
		}

		/// <summary>
		/// Gets a value indicating whether [use current CONMON manager selections].
		/// </summary>
		/// <value>
		///   <c>true</c> if [use current CONMON manager selections]; otherwise, <c>false</c>.
		/// </value>
		bool IProvidesNicsSpecification.UseCurrentConMonManagerSelections => false;

		/// <summary>
		/// Gets a value indicating whether [fall back to configuration file].
		/// </summary>
		/// <value>
		///   <c>true</c> if [fall back to configuration file]; otherwise, <c>false</c>.
		/// </value>
		bool IProvidesNicsSpecification.FallBackToConfigFile => ProcessUtil.IsInDevelopmentMode;

		/// <summary>
		/// Gets the specification.
		/// </summary>
		/// <returns>The NIC names, or null when there is no primary adapter</returns>
		NicsSpecification IProvidesNicsSpecification.GetSpecification()
		{
			// Slot0 is the primary adapter; without it no specification is returned at all.
			var primaryAdapterConfiguration=Singleton<NetworkAdapters>.Instance
				.GetAdapterConfig(NetAdapterId.Slot0);
			if(primaryAdapterConfiguration==null)
				return null;

			// The secondary adapter is optional; when Slot1 is absent its name stays null and a
			// primary-only setup results.
			var secondaryAdapterConfiguration=Singleton<NetworkAdapters>.Instance
				.GetAdapterConfig(NetAdapterId.Slot1);
			var nicNames=new NicsSpecification();
			nicNames.PrimaryInterfaceName=
				primaryAdapterConfiguration.ConnectionName;
			nicNames.SecondaryInterfaceName=
				secondaryAdapterConfiguration!=null
					? secondaryAdapterConfiguration.ConnectionName
					: null;
			return nicNames;
		}
	}
}
