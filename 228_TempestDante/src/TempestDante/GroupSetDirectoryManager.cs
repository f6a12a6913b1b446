/*
 * Reads interface names from an XML file in the running executable's directory and turns them into
 * a NicsSpecification. A load failure, or a root element not named config, gives null. Missing
 * interface elements or name attributes only give null names.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Xml.Linq;
using PRIRORA.TempestDante.NetworkConfig;

namespace PRIRORA.TempestDante
{
    internal static class GroupSetDirectoryManager
    {
        private const string ConfigFileName = "DanteNetworkInterfaceConfig.xml";
        private const string ConfigElementName = "config";
        private const string PrimaryInterfaceElementName = "primaryInterface";
        private const string SecondaryInterfaceElementName = "secondaryInterface";
        private const string NameAttributeName = "name";

        public static string BatchBuildServer
        {
            get
            {
                // Gives the directory of the current process's main module, and the Process object
                // is disposed after use.
                using (var process = Process.GetCurrentProcess()) return Path.GetDirectoryName(process.MainModule.FileName);
            }
        }

        public static NicsSpecification SaveReference()
        {
            XDocument configFileContents;
            try
            {
                configFileContents = XDocument.Load(BatchBuildServer + "\\" + ConfigFileName);
            }
            catch (Exception)
            {
                // A missing file, an unreadable path or malformed XML all end here and are
                // reported to callers as null.
                return null;
            }
            var configRoot = configFileContents.Element(ConfigElementName);
            if (configRoot == null)
            {
                return null;
            }
            // For example, a config root with a primaryInterface whose name is A and no
            // secondaryInterface gives primary A and a null secondary. A spec without a primary is
            // still returned, but it is not valid.
            return new NicsSpecification
            {
                PrimaryInterfaceName = ReadInterfaceName(configRoot, PrimaryInterfaceElementName),
                SecondaryInterfaceName = ReadInterfaceName(configRoot, SecondaryInterfaceElementName)
            };
        }

        private static string ReadInterfaceName(XElement configRoot, string elementName)
        {
            var element = configRoot.Element(elementName);
            return element?.Attribute(NameAttributeName)?.Value;
        }
    }
}
