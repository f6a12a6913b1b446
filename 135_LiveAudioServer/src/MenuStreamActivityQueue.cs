using PRIRORA.BulkIO;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.NetworkTypes;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace LiveAudioServer
{
    /// <summary>
    /// Imported into the <see cref="DeviceRouterPort"/> to provide menu/control surface (HIO) naming of port <see cref="Domain"/>s and <see cref="FunctionId"/>s.
    /// These function IDs are then used in other routing related keys, for example naming of keys in the Patch Key Bar.
    /// </summary>
    internal static class MenuStreamActivityQueue
    {
        /// <summary>
        /// Publishes the <see cref="Domain"/>s and <see cref="FunctionId"/>s for the numbered domains in the <see cref="TempestSolraLorDomainMap{Domain, V}">Cards DomainMap</see> in the MADI Port Driver.
        /// Creates <see cref="FunctionId"/>s with <see cref="DomainNameFunction"/>s for numbered input and output port domains.
        /// </summary>
        /// <param name="portDriver">Instance of <see cref="MadiPortDriver"/>.</param>
        /// <seealso cref="TempestSolraLorDomainMap{Domain, V}"/>
        /// <seealso cref="Domain"/>
        public static void PublishDeployment( MainDspCorePrimaryMadiPortDriver portDriver )
        {
            // A null driver is skipped without an error.
            if ( portDriver == null )
            {
                return;
            }

            // 2. Define the function parts of the FunctionId based on the MadiPortDriver.HostRangeId.
            AssignerRegularity regularity;
            int regular;
            int index;
            // Every input and output FunctionId for this port uses the same regularity, regular
            // and index, taken from the driver's host range.
            Extensions.GetAssignerFunctionArguments(portDriver, out regularity, out regular, out index);
            PublishDomainNames( portDriver.MadiPortNetDomains.NumberedInputDomains, number => new FunctionId( "Input Name " + number, regularity, regular, index ) );
            PublishDomainNames( portDriver.MadiPortNetDomains.NumberedOutputDomains, number => new FunctionId( "Output Name " + number, regularity, regular, index ) );
        }

        /// <summary>
        /// Creates a <see cref="DomainNameFunction"/> named by its one-based number for each of the domains.
        /// </summary>
        /// <param name="domains">The numbered domains.</param>
        /// <param name="createFunctionId">Creates the <see cref="FunctionId"/> for a domain number.</param>
        private static void PublishDomainNames( IEnumerable<Domain> domains, Func<int, FunctionId> createFunctionId )
        {
            // Domain numbers are one-based in enumeration order; for example, the third domain is
            // named "Input Name 3" with display text "3".
            foreach ( var temp in domains.Select( (t, i) => new TemplateCollectionActivityQueue<Domain, int>(t, i + 1) ) )
            {
                var functionId = createFunctionId( temp.number );
                var domainNameFunction = new DomainNameFunction( functionId, temp.number.ToString( CultureInfo.InvariantCulture ) );
                domainNameFunction.Domain = temp.domain;
                // The DomainNameFunction is only configured and not stored here.
                domainNameFunction.IsUserConfigurable = functionId.IsConfigurable();
            }
        }

        /// <summary>
        /// Assists in determining whether the FunctionId regularity type is configurable.
        /// </summary>
        /// <param name="functionId">The FunctionId instance.</param>
        /// <returns>True if configurable.</returns>
        private static bool IsConfigurable( this FunctionId functionId )
        {
            var regularity = functionId.Regularity;
            // Names on MADI and Blacklight card ports are fixed; every other regularity lets the
            // user edit the name.
            if ( regularity == AssignerRegularity.PerMadiCard || regularity == AssignerRegularity.PerBlacklightCard )
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Provides code for <see cref="DeviceRouterPort"/> to set function location configuration keys with <see cref="MenuStreamActivityQueue.PublishDeployment"/>.
        /// </summary>
        public class DeviceProviderActivityQueue : IControlsMadiPorts
        {
            /// <summary>
            /// Constructor.
            /// </summary>
            public DeviceProviderActivityQueue( )
            {
            }

            void IControlsMadiPorts.ProcessPort( MainDspCorePrimaryMadiPortDriver portDriver )
            {
                // 1. Get numbered DomainMaps for input and output MadiPortDriver (card) in numerical order.
                // 2. Define the function parts of the FunctionId based on the MadiPortDriver.HostRangeId.
                // 3. Define the human user-friendly name of the FunctionId using the domain index i.e. 1, 2, 3...
                // 4. Associate the human readable DomainNameFunction with the FunctionId (and, therefore, the expected numbered input Domain in this driver.)
                // 5. Repeat for numbered output DomainMap and domains.
                PublishDeployment( portDriver );
            }
        }
    }
}
