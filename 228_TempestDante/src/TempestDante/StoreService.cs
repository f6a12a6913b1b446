/*
 * Reads the primary and secondary interface names from DanteNetworkInterfaceConfig.xml next to the
 * running executable. The expected shape is a config root holding primaryInterface and
 * secondaryInterface elements, each with a name attribute. It returns null if the file cannot be
 * loaded or parsed, or if the root is not named config. A missing element or attribute only makes
 * that one name null.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Xml.Linq;
using PRIRORA.TempestDante.NetworkConfig;

namespace PRIRORA.TempestDante
{
    static class StoreService
    {
        private const string configFile = "DanteNetworkInterfaceConfig.xml";
        private const string configElementName = "config";
        private const string primaryInterfaceElementName = "primaryInterface";
        private const string secondaryInterfaceElementName = "secondaryInterface";
        private const string interfaceNameAttributeName = "name";

        /// <summary>
        /// Get the directory from which this program was run.
        /// The configuration file is expected to be next to the executing program.
        /// </summary>
        public static string ConfigurationFilesDirectory
        {
            get
            {
                // The Process object is disposed after use. MainModule.FileName is the path of the
                // executable, and its directory is returned.
                using (var process = Process.GetCurrentProcess()) return Path.GetDirectoryName(process.MainModule.FileName);
            }
        }

        public static NicsSpecification ReadNicResourcesSetting()
        {
            XDocument doc;
            try
            {
                // The path is joined with a backslash, so it assumes Windows-style paths.
                doc = XDocument.Load(ConfigurationFilesDirectory + "\\" + configFile);
            }
            catch (Exception)
            {
                // Any load failure, such as a missing file, no access or malformed XML, becomes
                // null.
                return null;
            }

            // XDocument.Element matches the root only when it is named config.
            XElement root = doc.Element(configElementName);
            if (root == null)
            {
                return null;
            }
            return new NicsSpecification()
                {
                    PrimaryInterfaceName = ProcessXmlFile(root, primaryInterfaceElementName),
                    SecondaryInterfaceName = ProcessXmlFile(root, secondaryInterfaceElementName)
                };
        }

        /// <summary>
        /// Only the first matching child element is read. An attribute that is present but empty
        /// returns an empty string, not null.
        /// </summary>
        private static string ProcessXmlFile(XElement root, string elementName)
        {
            XElement scope = root.Element(elementName);

            if (scope != null)
            {
                XAttribute attribute = scope.Attribute(interfaceNameAttributeName);

                if (attribute != null)
                {
                    return attribute.Value;
                }
            }
            return null;
        }
    }
}
