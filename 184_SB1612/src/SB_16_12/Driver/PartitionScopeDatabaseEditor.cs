/*
 * Gathers, once at type initialization, the DeviceParameterId enum entries marked with
 * ChannelOwnershipMacroAttribute. A nested helper tests whether a device IO's ownership domain
 * equals a stored domain id, and it reads that field at call time, so the field must be set first.
 */
using System.Linq;

using PRIRORA.SB_16_12;
using PRIRORA.UtilsLib;

namespace SB_16_12.Driver
{
	/// <summary>
	///     Exposes ownership-related implementation artifacts.
	/// </summary>
	static class PartitionScopeDatabaseEditor
	{
		/// <summary>
		/// Pairs whose attribute Value is null are dropped and only their Keys are kept, so the
		/// array lists just the attributed ids, fixed when the class loads.
		/// </summary>
		static readonly DeviceParameterId[] outputID = AttributeHelpers.GetFromEnumEntries<DeviceParameterId,
		                                                                                   PRIRORA.TempestDante.JalveVik.Annotations
		                                                                                                 .ChannelOwnershipMacroAttribute>( )
		                                                               .Where( outputID => outputID.Value != null )
		                                                               .Select( outputID => outputID.Key )
		                                                               .ToArray( );


		sealed class ConfigDictionaryDatabaseEditor<T> where T : PRIRORA.TempestDante.IODevice.IHostsAccessibleDeviceParameters<DeviceParameterId>,
		                                                         PRIRORA.TempestDante.IODevice.IHostsDanteDeviceIO
		{
			/// <summary>
			/// Public and mutable; ExtractControl compares against whatever it holds when called.
			/// </summary>
			public PRIRORA.WelveZo.Ownership.DomainId domainId;


			/// <summary>
			///     Records when the device claims control over the context's ownership domain.
			/// </summary>
			internal bool ExtractControl( PRIRORA.TempestDante.IODevice.DanteDeviceIO output )
			{
				// A device with no ownership domain never matches, and checking HasValue first
				// avoids reading Value on an empty nullable, which would throw.
				if ( output.OwnershipDomainId.HasValue )
				{
					return ( output.OwnershipDomainId.Value == this.domainId );
				}

				return false;
			}
		}
	}
}
