/*
 * Reads the primary and secondary network interface names from an XML file next to the running
 * executable. Load returns null when the file can't be loaded or parsed, or when it has no
 * "config" root. Otherwise each name comes from the "name" attribute of its element, and a name is
 * null when that element or attribute is missing.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.NetworkInformation;
using System.Xml.Linq;


namespace PRIRORA.TempestDante.NetworkConfig
{
	static internal class NetworkInterfaceConfigFile
	{
		private const string FileName = "DanteNetworkInterfaceConfig.xml";
		const string RootElementName = "config";
		const string PrimaryInterfaceElementName = "primaryInterface";
		const string SecondaryInterfaceElementName = "secondaryInterface";
		const string NameAttributeName = "name";

		/// <summary>
		/// The folder of the current process's main module, where Load looks for the config file.
		/// </summary>
		public static string ExecutableDirectory
		{
			get
			{
				using (var process = Process.GetCurrentProcess())
				{
					return Path.GetDirectoryName(process.MainModule.FileName);
				}
			}
		}

        public static NicsSpecification Load()
		{
			XDocument document;
			try {
				document = XDocument.Load(ExecutableDirectory + "\\DanteNetworkInterfaceConfig.xml");
			} catch (Exception) {
				return null;
			}

			var root = document.Element(RootElementName);
			return root == null ? null : new NicsSpecification {
				PrimaryInterfaceName = GetInterfaceName(root, PrimaryInterfaceElementName),
				SecondaryInterfaceName = GetInterfaceName(root, SecondaryInterfaceElementName)
			};
		}

		private static string GetInterfaceName(XElement root, string elementName)
		{
			var element = root.Element(elementName);
			if (element != null)
			{
				var nameAttribute = element.Attribute(NameAttributeName);
				if (nameAttribute != null)
				{
					return nameAttribute.Value;
				}
			}

			return null;
		}
	}
}
