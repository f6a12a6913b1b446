using System;
using System.Diagnostics;
using System.IO;
using System.Xml.Linq;
using PRIRORA.TempestDante.NetworkConfig;

namespace PRIRORA.TempestDante
{
    /// <summary>
    /// Reads Dante interface configurations from the DanteNetworkInterfaceConfig.xml
    /// </summary>
    internal static class DanteNetworkInterfaceFileReader
    {
        private const string ConfigFileName = "DanteNetworkInterfaceConfig.xml";
        private const string ConfigElementName = "config";
        private const string PrimaryInterfaceElementName = "primaryInterface";
        private const string SecondaryInterfaceElementName = "secondaryInterface";
        private const string NameAttributeName = "name";

        /// <summary>
        /// The directory holding the XML file with Dante interface settings.
        /// </summary>
        public static string ConfigDirectory {
            // The file is looked up beside the running executable, not the working directory, so
            // launching from elsewhere still finds it.
            get { using (var process = Process.GetCurrentProcess()) return Path.GetDirectoryName(process.MainModule.FileName); }
        }

        /// <summary>
        /// Reads the Dante interface configuration.
        /// </summary>
        /// <returns>
        /// Returns null if the configuration file doesn't exist or has an inappropriate
        /// XML content.
        /// </returns>
        public static NicsSpecification ReadNetworkInterfaces()
        {
            XDocument p_xDoc;
            try
            {
                // Any load failure, including a missing file, a locked file or malformed XML, is
                // swallowed and reported as null, the same as no configuration.
                p_xDoc = XDocument.Load(ConfigDirectory + @"\" + ConfigFileName);
            } // try
            catch (Exception)
            {
                // no network interface file information: treat it
                // the same as a file with no information at all
                return null;
            }// catch
            // Only a root element named config is accepted; any other root gives null rather than
            // a partial specification.
            XElement config = p_xDoc.Element(ConfigElementName);
            if (config == null)
            {
                return null; // inappropriate format
            }
            // Either name may be null independently, when its element or name attribute is absent,
            // so callers must handle a primary without a secondary and the reverse.
            return new NicsSpecification {
                PrimaryInterfaceName

                    = ReadInterfaceName (config, PrimaryInterfaceElementName),
                SecondaryInterfaceName

                    = ReadInterfaceName (config, SecondaryInterfaceElementName)
            };
        } // ReadNetworkInterfaces()

        private static string ReadInterfaceName(XElement element, string interfaceName)
        {
            XElement interfaceConfig = element.Element(interfaceName);
            if (interfaceConfig != null)
            {
                XAttribute name = interfaceConfig.Attribute(NameAttributeName);
                // An empty name attribute returns an empty string, not null.
                if (name != null) return name.Value;
            } // if
            return null;
        } // ReadInterfaceName()

    } // class DanteNetworkInterfaceFileReader
} // namespace TempestDante
