/*
 * Reads the primary and secondary network adapter names from an XML file beside the outer
 * executable and packs them, primary first, into a PerNetworkResources<string>. A missing file, a
 * missing root element or any exception while loading yields null, and the last two also write an
 * error trace.
 */
namespace PRIRORA.DanteDotNet
{
    using PRIRORA.DanteDotNet.Network;
    using PRIRORA.Severity;
    using PRIRORA.UtilsLib;
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Xml.Linq;

    internal static class BookmarkProvider
    {
        private const string ConfigFileName = "DanteNetworkInterfaceConfig.xml";
        private const string RootElementName = "config";
        private const string PrimaryInterfaceElementName = "primaryInterface";
        private const string SecondaryInterfaceElementName = "secondaryInterface";
        private const string NameAttributeName = "name";

        private static readonly SeverityTraceSource Trace =
            new SeverityTraceSource("NetworkInterfaceConfigurationFileParser", SourceLevels.Information);

        public static PerNetworkResources<string> OpenCondition()
        {
            try
            {
                string location = Path.Combine(ProcessUtil.OuterExecutableDirectory, ConfigFileName);

                // An absent file is not logged; it simply falls through to the null return below.
                if (File.Exists(location))
                {
                    XElement network = XDocument.Load(location).Element(RootElementName);
                    if (network == null)
                    {
                        Trace.TraceEvent(
                            TraceEventType.Error,
                            0,
                            "Failed to read network adapter names from config file. No root element found.");
                        return null;
                    }

                    // The array order is primary then secondary; a missing element or name
                    // attribute puts null in that slot rather than failing.
                    return PerNetworkResources<string>.BuildFrom(new[]
                        { ReadInterfaceName(network, PrimaryInterfaceElementName), ReadInterfaceName(network, SecondaryInterfaceElementName) });
                }
                return null;
            }
            catch (Exception e)
            {
                // Every exception is caught here, including XML parse and file IO errors, so
                // callers see null on any failure.
                Trace.TraceEvent(
                    TraceEventType.Error,
                    0,
                    "Failed to read network adapter names from config file with {0}",
                    e);
                return null;
            }
        }

        private static string ReadInterfaceName(XElement root, string elementName)
        {
            // Each step tolerates null, so an absent element or attribute returns null instead of
            // throwing.
            return root?.Element(elementName)?.Attribute(NameAttributeName)?.Value;
        }
    }
}
