/*
 * Reads primary and secondary network interface names from an XML file beside the running
 * executable. DisconnectPage loads the file, requires a root config element and asks
 * GetInterfaceName for each interface. A load failure or missing root gives null for the whole
 * result, while a missing interface element or name attribute leaves just that name null.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Xml.Linq;
using PRIRORA.TempestDante.NetworkConfig;

namespace PRIRORA.TempestDante
{
    internal static class AddinSiteEditorSerializer
    {
        private const string ConfigFileName = "DanteNetworkInterfaceConfig.xml";
        private const string ConfigElementName = "config";
        private const string PrimaryInterfaceElementName = "primaryInterface";
        private const string SecondaryInterfaceElementName = "secondaryInterface";
        private const string NameAttributeName = "name";

        /// <summary>
        /// The directory of the current process's main module; the Process object is disposed once
        /// the path is read.
        /// </summary>
        public static string GenerateAssembly { get { using (var process = Process.GetCurrentProcess()) return Path.GetDirectoryName(process.MainModule.FileName); } }

        public static NicsSpecification DisconnectPage()
        {
            XDocument document;
            try
            {
                // The path is joined with a backslash, so it assumes Windows-style paths.
                document = XDocument.Load(GenerateAssembly + "\\" + ConfigFileName);
            }
            catch (Exception)
            {
                // Any failure, such as a missing file, malformed XML or denied access, becomes
                // null instead of an exception.
                return null;
            }
            // Element on the document matches only the root, as in <config><primaryInterface
            // name="Ethernet"/></config>.
            var networkConfig = document.Element(ConfigElementName);
            if (networkConfig == null)
            {
                return null;
            }
            return new NicsSpecification
            {
                PrimaryInterfaceName = GetInterfaceName(networkConfig, PrimaryInterfaceElementName),
                SecondaryInterfaceName = GetInterfaceName(networkConfig, SecondaryInterfaceElementName)
            };
        }

        private static string GetInterfaceName(XElement configElement, string elementName)
        {
            var interfaceElement = configElement.Element(elementName);
            if (interfaceElement != null)
            {
                var nameAttribute = interfaceElement.Attribute(NameAttributeName);
                if (nameAttribute != null)
                {
                    return nameAttribute.Value;
                }
            }
            return null;
        }
    }
}
