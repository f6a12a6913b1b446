/*
 * Reads the NIC selection from an XML file in the executable's directory. The file is expected to
 * have a root config element with primaryInterface and secondaryInterface children, each carrying
 * a name attribute. Any failure to load the file, or a missing root element, gives null. A missing
 * child element or attribute only leaves that one interface name null in the returned
 * specification.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Xml.Linq;

using PRIRORA.TempestDante.NetworkConfig;

namespace PRIRORA.TempestDante.Process
{
    /// <summary>
    /// Basic input/output for configuration provided through Xml files.
    /// </summary>
    internal static class XmlFileIo
    {
        private const string configFileName = "DanteNetworkInterfaceConfig.xml";
        private const string rootElementName = "config";
        private const string primaryInterfaceName = "primaryInterface";
        private const string secondaryInterfaceName = "secondaryInterface";
        private const string nameAttributeName = "name";

        public static string ApplicationPath
        {
            // The Process object is disposed as soon as the directory has been read.
            get { using (var process = System.Diagnostics.Process.GetCurrentProcess()) return Path.GetDirectoryName(process.MainModule.FileName); }
        }

        public static NicsSpecification ReadConfigurationTextFile()
        {
            XDocument document;
            try
            {
                // The backslash separator assumes a Windows path.
                string configFilePath = ApplicationPath + "\\" + configFileName;
                document = XDocument.Load(configFilePath);
            }
            catch (Exception)
            {
                return null;
            }


            // Element matching is exact and case-sensitive, with no XML namespace, so a namespaced
            // or differently cased root is treated as absent.
            var rootElement = document.Element(rootElementName);
            if (rootElement == null)
            {
                return null;
            }

            var spec = new NicsSpecification()
            {
                PrimaryInterfaceName = ReadNicFromConfig(rootElement, primaryInterfaceName),
                SecondaryInterfaceName = ReadNicFromConfig(rootElement, secondaryInterfaceName),
            };

            return spec;
        }

        private static string ReadNicFromConfig(XElement configElement, string interfaceNicElementName)
        {
            // Only the first child with this name is read.
            var iface = configElement.Element(interfaceNicElementName);
            if (iface != null)
            {
                string name;
                var nameAttribute = iface.Attribute(nameAttributeName);
                if (nameAttribute != null)
                {
                    name = nameAttribute.Value;
                    return name;
                }
            }

            return null;
        }
    }
}
