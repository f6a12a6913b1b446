using System;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Discovery;
using System.Xml;
using PRIRORA.UtilsLib;

namespace PRIRORA.NetworkUtils.Platform
{
    public static class EndpointDiscoveryMetadataHelper
    {
        public static void Show(this EndpointDiscoveryMetadata endpointDiscoveryMetadata, string preamble)
        {
            Console.WriteLine($"{preamble}Address: \"{endpointDiscoveryMetadata.Address}\"");
            Console.WriteLine($"{preamble}Contracts: [{endpointDiscoveryMetadata.ContractTypeNames.AsString(false, false, " " )}]");
            Console.WriteLine($"{preamble}Extensions: [{endpointDiscoveryMetadata.Extensions.AsString(false, false,  " " )}]");
            Console.WriteLine($"{preamble}Listen URIs: [{endpointDiscoveryMetadata.ListenUris.AsString(false, false, " " )}]");
            Console.WriteLine($"{preamble}Scopes: [{endpointDiscoveryMetadata.Scopes.AsString(false, false, " " )}]");
            Console.WriteLine($"{preamble}Version: {endpointDiscoveryMetadata.Version}");
        }

        /// <summary>
        /// Checks whether the endpoint advertises a contract whose short name matches the short name
        /// of the given contract type.
        ///
        /// This system is loosely coupled through contract and other naming conventions.
        /// </summary>
        /// <param name="endpointDiscoveryMetadata"></param>
        /// <param name="contracType"></param>
        /// <returns></returns>
        public static bool ContainsContract(this EndpointDiscoveryMetadata endpointDiscoveryMetadata, Type contracType)
        {
            string serviceShortName = contracType.ToString().Split('.').Last();

            foreach (XmlQualifiedName qName in endpointDiscoveryMetadata.ContractTypeNames)
            {
                if (qName.Name.Split(':').Last() == serviceShortName)
                    return true;
            }

            return false;
        }
    }
}
