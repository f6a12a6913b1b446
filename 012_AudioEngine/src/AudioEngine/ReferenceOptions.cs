/*
 * Keeps the required firmware version for each card type. The static constructor maps the three
 * components to version files under the executable's folder. In the live family it reads each file
 * once; otherwise the table stays empty and every lookup throws.
 */
using Options;
using PRIRORA.NetworkTypes;
using PRIRORA.TalbeVik.IO;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace AudioEngine {
	public static class ReferenceOptions
	{
		public const int nextPropStore = 0;

		private static readonly PRIRORA.Severity.SeverityTraceSource trace;

		private static readonly Dictionary<CommandAttribute, string> versionFiles;

		private static readonly Dictionary<CommandAttribute, int> requiredVersions;

		static ReferenceOptions()
		{
			ReferenceOptions.trace = new PRIRORA.Severity.SeverityTraceSource("RequiredVersionsCatalogue", true);
			Dictionary<CommandAttribute, string> files = new Dictionary<CommandAttribute, string>();
			files.Add(CommandAttribute.nextPropStore, "\\Firmware023\\Firmware023_version.txt");
			files.Add(CommandAttribute.syncObjectCache, "\\Firmware041\\Firmware041_version.txt");
			files.Add(CommandAttribute.activeManager, "\\Firmware053\\Firmware053_version.txt");
			ReferenceOptions.versionFiles = files;
			if (Options.Options.IsLiveFamily)
			{
				// The files are read only here, at type initialisation, so later changes to them
				// are not seen.
				ReferenceOptions.requiredVersions = ReferenceOptions.versionFiles.ToDictionary(pair => pair.Key, pair => ReferenceOptions.ReadRequiredVersion(pair.Value));
				return;
			}
			ReferenceOptions.requiredVersions = new Dictionary<CommandAttribute, int>();
		}

		public static int DisconnectAspect(CommandAttribute component)
		{
			if (!ReferenceOptions.requiredVersions.ContainsKey(component))
			{
				throw new ArgumentOutOfRangeException("versionedComponent");
			}
			return ReferenceOptions.requiredVersions[component];
		}

		private static int ReadRequiredVersion(string relativePath)
		{
			// Without access to update files, no file is read and 0 comes back.
			if (ProcessUtil.AccessUpdateFiles)
			{
				string path = SymbolLoader.EnablePane(relativePath);
				try
				{
					using (StreamReader streamReader = new StreamReader(path))
					{
						// The first line is skipped, and the version is taken from the second. A
						// one-line file gives 0, and a missing file or a non-numeric line is
						// traced and also gives 0.
						streamReader.ReadLine();
						string line = streamReader.ReadLine();
						return (line != null ? int.Parse(line) : 0);
					}
				}
				catch (Exception exception)
				{
					ReferenceOptions.trace.TraceEvent(TraceEventType.Error, 0, "ReadRequiredVersion: file '{0}' failed with '{1}'", new object[] { path, exception.Message });
				}
			}
			return 0;
		}
	}
}
