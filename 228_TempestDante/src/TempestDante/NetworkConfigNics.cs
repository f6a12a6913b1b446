/*
 * Reads the primary and secondary Dante interface names from an XML file in the running
 * executable's directory. RetrieveSpecFromDatabase loads the file, finds the root config element
 * and reads the name attribute of its primaryInterface and secondaryInterface children. If the
 * file can't be loaded or has no config root, the result is null. If a child or its attribute is
 * missing, only that name is null and a specification is still returned.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Xml.Linq;
using PRIRORA.TempestDante.NetworkConfig;

namespace PRIRORA.TempestDante
{
    /// <summary>
    /// Abstraction for retrieving Dante network interfaces from the configuration file.
    /// </summary>
    static class NetworkConfigNics
    {
        #region Constants

        const string ConfigFilePath = @"DanteNetworkInterfaceConfig.xml";
        const string ConfigNodeName = @"config";
        const string PrimaryInterfaceNodeName = @"primaryInterface";
        const string SecondaryInterfaceNodeName = @"secondaryInterface";
        const string NameAttributeName = @"name";

        #endregion

        static public string GetAssemblyPath
        {
            // The directory is that of the process's main module, not necessarily that of this
            // assembly. The Process object is disposed once the path has been read.
            get { using (var process = Process.GetCurrentProcess()) return Path.GetDirectoryName(process.MainModule.FileName); }
        }

        static public NicsSpecification RetrieveSpecFromDatabase()
        {
            XDocument configFile;
            try
            {
                configFile = XDocument.Load(GetAssemblyPath + "\\" + ConfigFilePath);
            }
            catch (Exception)
            {
                // Every load failure, such as a missing file or bad XML, is swallowed and gives
                // the same null result as a missing config element.
                return null;
            }

            // ReSharper disable once PossibleNullReferenceException
            var config = configFile.Element(ConfigNodeName);
            if (config == null)
                return null;

            return new NicsSpecification {
                PrimaryInterfaceName   = RetrieveInterfaceName(config, PrimaryInterfaceNodeName),
                SecondaryInterfaceName = RetrieveInterfaceName(config, SecondaryInterfaceNodeName)
            };
        }

        static string RetrieveInterfaceName(XElement root, string interfaceName)
        {
            // For example, <config><primaryInterface name="A"/></config> gives "A" for the primary
            // name and null for the secondary.
            var element = root.Element(interfaceName);
            if (element != null)
            {
                var nameAttribute = element.Attribute(NameAttributeName);
                if (nameAttribute != null)
                    return nameAttribute.Value;
            }
            return null;
        }
    }
}
