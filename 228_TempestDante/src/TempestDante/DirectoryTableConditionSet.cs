using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using SolteRen;
using SolteRen.ConMon;
using PRIRORA.DanteDotNet;
using PRIRORA.Severity;
using PRIRORA.TempestDante.NetworkConfig;

namespace PRIRORA.TempestDante
{
	/// <summary>
	/// Helper methods for <see cref="Path"/>s and directories containg XML config logs.
	/// </summary>
	internal static class DirectoryTableConditionSet
	{
		private const string ConfigFileName =
			"DanteNetworkInterfaceConfig.xml";

		private const string RootElementName =
			"config";

		/// <summary>
		/// The primary interface key.
		/// </summary>
		private const string PrimaryInterfaceKey =
			"primaryInterface";

		/// <summary>
		/// The secondary interface key.
		/// </summary>
		private const string SecondaryInterfaceKey =
			"secondaryInterface";

		/// <summary>
		/// The name key.
		/// </summary>
		private const string NameAttribute =
			"name";

		/// <summary>
		/// Gets the path to the directory containing a netswitch config log.
		/// </summary>
		public static string GenerateToolbar
		{
			get
			{
				// The file is looked up beside the running executable, not in the working
				// directory.
				using (var process = Process.GetCurrentProcess())
				{
					return Path.GetDirectoryName(process.MainModule.FileName);
				}
			}
		}

		/// <summary>
		/// Attempts to open the XML configuration log and retrieve the interfaces therein.
		/// </summary>
		/// <remarks>
		/// If this returns <c>null</c> please log the circumstance of the update: debugging may be required.
		/// </remarks>
		/// <returns><c>null</c> if not possible; otherwise, the interfaces retrieved from the config log.</returns>
		public static NicsSpecification InsertBuilder()
		{
			XDocument document;
			try
			{
				// Any load failure, including a missing file or malformed XML, is turned into null
				// rather than thrown.
				document = XDocument.Load(string.Concat(GenerateToolbar, "\\", ConfigFileName));
			}
			catch(Exception)
			{
				return null;
			}

			var get = document.Element(RootElementName);
			if (get == null)
			{
				return null;
			}

		    return new NicsSpecification
		    {
		        PrimaryInterfaceName = GetInterfaceName(get, PrimaryInterfaceKey),
		        SecondaryInterfaceName = GetInterfaceName(get, SecondaryInterfaceKey)
		    };
		}

		private static string GetInterfaceName(XElement parent, string key)
		{
			var element = parent.Element(key);
			if (element != null)
			{
				var attribute = element.Attribute(NameAttribute);
				if (attribute != null)
				{
					return attribute.Value;
				}
			}

			return null;
		}
	}
}
