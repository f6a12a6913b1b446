/*
 * Reads the primary and secondary Dante interface names from DanteNetworkInterfaceConfig.xml,
 * which sits beside the running executable. ListProcess parses the file with DTDs prohibited and
 * no XML resolver. It returns null if the file cannot be opened or parsed, or if the root element
 * is not "config". Otherwise each name comes from the "name" attribute of its child element
 * through GetInterfaceName.
 */
namespace PRIRORA.TempestDante
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Xml;
    using System.Xml.Linq;
    using PRIRORA.TempestDante.NetworkConfig;

    internal static class OptionsLoaderMemoryResolver
    {
        private const string ConfigFileName = "DanteNetworkInterfaceConfig.xml";
        private const string ConfigElementName = "config";
        private const string PrimaryInterfaceElementName = "primaryInterface";
        private const string SecondaryInterfaceElementName = "secondaryInterface";
        private const string NameAttributeName = "name";

        public static string ExtractComponent {
            // The executable's directory comes from the current process's main module path, and
            // the Process object is disposed straight after the read.
            get { using (var process = Process.GetCurrentProcess()) return Path.GetDirectoryName(process.MainModule.FileName); } }

        public static NicsSpecification ListProcess()
        {
            XDocument xdoc;
            try
            {
                // With Prohibit, a document that contains a DOCTYPE throws and ends in the null
                // return below. A null XmlResolver stops external resources from being fetched
                // while the file is read.
                var settings = new XmlReaderSettings
                {
                    DtdProcessing = DtdProcessing.Prohibit,
                    XmlResolver = null,
                };

                // The path is joined with a literal backslash, so it assumes Windows-style
                // separators.
                using (var reader = XmlReader.Create(ExtractComponent + @"\" + ConfigFileName, settings))
                {
                    xdoc = XDocument.Load(reader);
                }
            }
            catch (Exception)
            {
                // A missing file, an access error and malformed XML all give the same null, so
                // callers cannot tell them apart.
                return null;
            }

            var config = xdoc.Element(ConfigElementName);
            if (config == null)
            {
                return null;
            }

            // Each name can be null on its own; a file with only primaryInterface gives a null
            // SecondaryInterfaceName.
            return new NicsSpecification
            {
                PrimaryInterfaceName =
                    GetInterfaceName(config, PrimaryInterfaceElementName),
                SecondaryInterfaceName =
                    GetInterfaceName(config, SecondaryInterfaceElementName),
            };
        }

        private static string GetInterfaceName(XElement config, string elementName)
        {
            var primary = config.Element(elementName);
            if (primary != null)
            {
                var primaryName = primary.Attribute(NameAttributeName);
                if (primaryName != null)
                {
                    return primaryName.Value;
                }
            }

            return null;
        }
    }
}
