/*
 * Reads the primary and secondary network adapter names from an XML file named
 * DanteNetworkInterfaceConfig.xml in the OuterExecutableDirectory folder and builds a per-network
 * set of names from them. Parse returns null when the file is missing, when its root element is
 * not config, or when loading throws. Only the last two cases are logged. The caller treats null
 * as no names specified and moves on to another configuration mode.
 */
using System;
using System.Xml.Linq;
using System.IO;
using System.Diagnostics;
using PRIRORA.DanteDotNet.Network;
using static PRIRORA.UtilsLib.ProcessUtil;
using static System.IO.File;

namespace PRIRORA.DanteDotNet
{
    internal static class NetworkInterfaceConfigurationFileParser
    {
        private const string settingsFileName = "DanteNetworkInterfaceConfig.xml";
        private const string configElementName = "config";
        private const string primaryInterfaceElementName = "primaryInterface";
        private const string secondaryInterfaceElementName = "secondaryInterface";
        private const string NetworkAdapterNameAttributeName = "name";

        private static readonly PRIRORA.Severity.SeverityTraceSource traceSource = new PRIRORA.Severity.SeverityTraceSource("NetworkInterfaceConfigurationFileParser", SourceLevels.Information);
        public static PerNetworkResources<string> Parse()
        {
            try
            {
                var settingsFilePath = Path.Combine(OuterExecutableDirectory, settingsFileName);
                if (Exists(settingsFilePath))
                {
                    // XDocument.Element looks only at the document's root, so a root named
                    // anything other than config yields null here.
                    var configElement = XDocument.Load(settingsFilePath).Element(configElementName);
                    if (configElement == null)
                    {
                        traceSource.TraceEvent(TraceEventType.Error, 0, "Failed to read network adapter names from config file. No root element found.");
                        return null;
                    }

                    // Primary comes first and secondary second in the array. A missing element or
                    // name attribute gives a null entry rather than an error, so a file with only
                    // a primaryInterface element named Eth1 passes Eth1 followed by null.
                    return PerNetworkResources<string>.BuildFrom(new[]
                    {
                        configElement.Element(primaryInterfaceElementName)?.Attribute(NetworkAdapterNameAttributeName)?.Value,
                        configElement.Element(secondaryInterfaceElementName)?.Attribute(NetworkAdapterNameAttributeName)?.Value,
                    });
                }
            }
            catch (Exception x)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "Failed to read network adapter names from config file with {0}", x);
            }

            return null;
        }
    }
}
