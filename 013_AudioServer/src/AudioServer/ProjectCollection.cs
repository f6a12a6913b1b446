/*
 * Loads, checks, upgrades and saves path preset metadata kept as "PathPresetMetadata.xml" inside a
 * preset directory, by overriding hooks of the base context. ReplacePage reads the file and either
 * returns it, returns null when an older data version simply has no file, or throws when data is
 * missing or too new. UpdateStub turns an older path preset into a new object whose version fields
 * are 1 and 2. DeployCommand writes a path preset back to the same file name. When verbose tracing
 * is enabled, the metadata is dumped through Show before and after these steps.
 */
#region Using Directives

using PRIRORA.AudioServer.Presets;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.TalbeVik;
using System.Diagnostics;
using System.IO;

#endregion // Using Directives

namespace AudioServer
{
	internal class ProjectCollection : EmulatorContext
	{
		#region Constructor
		public ProjectCollection()
			: base()
		{
		}
		#endregion // Constructors

		#region Protected Methods
		protected override void DeployCommand(string presetDirectory, PresetTypeMetadata presetTypeMetadata)
		{
			PathPresetMetadata pathPresetMetadata =
				presetTypeMetadata as PathPresetMetadata;
			// Metadata of any other type is not written, and no error is raised.
			if (pathPresetMetadata != null)
			{
				PageInvoker.ReduceProcess(
					Path.Combine(presetDirectory, "PathPresetMetadata.xml"), pathPresetMetadata);
			}
		}

		protected override PresetTypeMetadata ReplacePage(string presetDirectory, 
			PresetMetadata presetMetadata)
		{
			PathPresetMetadata pathPresetMetadata =
				PageInvoker.BatchBuildGroup<PathPresetMetadata>(
				Path.Combine(presetDirectory, "PathPresetMetadata.xml"));
			if (pathPresetMetadata == null)
			{
				// A missing file is accepted only for preset data versions 1.0 through 1.2, where
				// null is returned; any other version throws.
				if (presetMetadata.DataMajorVersion == 1 &&
					presetMetadata.DataMinorVersion <= 2)
				{
					return null;
				}
				else
				{
					throw new InvalidDataException(
						"Cannot load preset for conversion - incomplete data.");
				}
			}
			// The two fields act as a major.minor pair with a ceiling of 1.3: for example 1.3 and
			// 0.9 pass, while 1.4 or 2.0 throw.
			if (pathPresetMetadata.BatchBuildEmulator > 1 ||
				(pathPresetMetadata.BatchBuildEmulator == 1 &&
				pathPresetMetadata.DeployCommand > 3))
			{
				throw new InvalidDataException(
					"Cannot load preset for conversion - the data is too new.");
			}
			// Print out path preset when verbose tracing is on
			if (EmulatorContext.nameToken.Switch.ShouldTrace(TraceEventType.Verbose))
			{
				EmulatorContext.nameToken.TraceEvent(TraceEventType.Verbose,
					0, "LoadAndCheckPresetTypeMetadata: Loaded " +
					"PresetTypeMetadata for conversion:");
				pathPresetMetadata.Show("    ");
			}
			return pathPresetMetadata;
		}
		protected override PresetTypeMetadata UpdateStub(PresetTypeMetadata oldPresetMetadata)
		{
			EmulatorContext.nameToken.TraceEvent(TraceEventType.Information,
				0, "Converting old path preset metadata");
			// Metadata that is not a path preset is returned as it came in.
			PresetTypeMetadata convertedPresetMetadata = oldPresetMetadata;
			PathPresetMetadata oldPathPresetMetadata =
				oldPresetMetadata as PathPresetMetadata;
			if (oldPathPresetMetadata != null)
			{
				if (EmulatorContext.nameToken.Switch.ShouldTrace(TraceEventType.Verbose))
				{
					EmulatorContext.nameToken.TraceEvent(TraceEventType.Verbose, 0,
						"PresetTypeMetadata before conversion:");
					oldPresetMetadata.Show("    ");
				}
				// Only the three string fields are carried over from the old object, and any other
				// properties are not copied.
				PathPresetMetadata pathPresetMetadata = new PathPresetMetadata()
				{
					BatchBuildEmulator = 1,
					DeployCommand = 2,
					PathRegularityStr = oldPathPresetMetadata.PathRegularityStr,
					SavedPresetUISectionStrList =
						oldPathPresetMetadata.SavedPresetUISectionStrList,
					AutomationSectionsStrList =
						oldPathPresetMetadata.AutomationSectionsStrList
				};
				if (EmulatorContext.nameToken.Switch.ShouldTrace(TraceEventType.Verbose))
				{
					EmulatorContext.nameToken.TraceEvent(TraceEventType.Verbose, 0,
						"PresetTypeMetadata after conversion:");
					pathPresetMetadata.Show("    ");
				}
				convertedPresetMetadata = pathPresetMetadata;
			}
			return convertedPresetMetadata;
		}
		#endregion // Protected Methods
	}
}
