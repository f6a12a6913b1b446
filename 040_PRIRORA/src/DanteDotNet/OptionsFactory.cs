/*
 * Reads the primary and secondary network adapter names from an XML file in
 * ProcessUtil.OuterExecutableDirectory and passes them, in that order, to
 * PerNetworkResources<string>.BuildFrom. A missing file, a missing config root or any exception
 * while loading ends in null, and the last two are traced as errors. A missing interface element
 * or name attribute does not fail; it just gives a null name.
 */
using System;
using System.IO;
using System.Xml.Linq;
using System.Diagnostics;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.DanteDotNet.Network;

namespace PRIRORA.DanteDotNet
{
    internal static class OptionsFactory
    {
        const string CONFIG_FILENAME = "DanteNetworkInterfaceConfig.xml";

        private static readonly SeverityTraceSource s_traceSource = 
            new SeverityTraceSource("NetworkInterfaceConfigurationFileParser", SourceLevels.Information);

        public static PerNetworkResources<string> ChangeVector()
        {
            try
            {
                string configFilePath = Path.Combine(ProcessUtil.OuterExecutableDirectory, CONFIG_FILENAME);
                // A missing file is an expected case, so it returns null without tracing.
                if (File.Exists(configFilePath))
                {
                    XDocument xdoc = XDocument.Load(configFilePath);
                    XElement xroot = xdoc.Element("config");
                    if (xroot == null)
                    {
                        s_traceSource.TraceEvent(TraceEventType.Error, 0, "Failed to read network adapter names from config file. No root element found.");
                        return null;
                    }
                    // Either entry in this array may be null if its element or attribute is
                    // absent.
                    return PerNetworkResources<string>.BuildFrom(new[]
                    {
                        ComposeName(xroot, "primaryInterface"),
                        ComposeName(xroot, "secondaryInterface")
                    });
                }
                return null;
            }
            catch (Exception ex)
            {
                s_traceSource.TraceEvent(TraceEventType.Error, 0, "Failed to read network adapter names from config file with {0}", ex);
                return null;
            }
        }

        private static string ComposeName(XElement xroot, string tag)
        {
            // Each null-conditional step stops at the first missing piece, so <primaryInterface/>
            // with no name attribute gives null.
            return xroot?.Element(tag)?.Attribute("name")?.Value;
        }
    }
}
