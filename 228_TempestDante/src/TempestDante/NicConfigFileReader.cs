/*
 * Reads the primary and secondary NIC names from an XML file beside the executable, and yields
 * null when the file cannot be loaded or lacks the root element.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Xml.Linq;
using PRIRORA.TempestDante.NetworkConfig;

namespace PRIRORA.TempestDante {
	internal static class NicConfigFileReader {
		private const string FileName = "DanteNetworkInterfaceConfig.xml";
		private const string RootElement = "config";
		private const string PrimaryElement = "primaryInterface";
		private const string SecondaryElement = "secondaryInterface";
		private const string NameAttribute = "name";

		public static string ApplicationDirectory { get {
			// Uses the main module's path, so the file is found next to the executable whatever
			// the working directory is.
			using (var process = Process.GetCurrentProcess()) return Path.GetDirectoryName(process.MainModule.FileName);
		} }
		
		public static NicsSpecification Load() {
			XDocument document;
			XElement root;
			NicsSpecification specification;
			try {
				document = XDocument.Load(ApplicationDirectory + "\\" + FileName);
			} catch(Exception) {
				return null;
			}
			root = document.Element(RootElement);
			if(root == null) { return null; }
			specification = new NicsSpecification();
			specification.PrimaryInterfaceName = ReadInterfaceName(root, PrimaryElement);
			specification.SecondaryInterfaceName = ReadInterfaceName(root, SecondaryElement);
			return specification;
		}

		/// <summary>
		/// Returns null when the element or its name attribute is absent, so a file holding only a
		/// primary interface yields a null secondary name.
		/// </summary>
		private static string ReadInterfaceName(XElement root, string elementName) {
			XElement element;
			XAttribute attribute;
			element = root.Element(elementName);
			if(element != null) {
				attribute = element.Attribute(NameAttribute);
				if(attribute != null) { return attribute.Value; }
			}
			return null;
		}
	}
}
