/*
 * Turns one path identifier into the identifiers of the paths grouped with it as format siblings.
 * The identifier is looked up in the supplied path store, FormatGroupReporterHelpers returns the
 * sibling group, and the result carries their identifiers, the format id and whether the path
 * covers the whole format. Construction asserts that side and top speaker support is off. An
 * unknown identifier throws InvalidOperationException; an empty sibling group only traces an
 * error.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Options;
using PRIRORA.AudioServer.Common;
using PRIRORA.AudioServer.Common.PathLib;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.AudioServer.PathLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.AudioServer.Presets
{
	/// <summary>
	/// Utility class for preset validation use. 
	/// </summary>
	public class SiblingFormattedPathPresetUtils
	{
		public SiblingFormattedPathPresetUtils(IStoresPaths pathStore)
		{
			// Checked once at construction, not on each lookup.
			PriroraAssert.Assert(!Options.Options.SupportsSideSpeakers && !Options.Options.SupportsTopSpeakers,
				"Does not support higher leg count formats");

			m_pathStore = pathStore;
		}

		public SiblingPathData GetFormattedPaths(RegularAndRegularity pathRegularAndRegularity)
		{
			return (GetFormattedPaths(GetPath(pathRegularAndRegularity)));
		}

		private SiblingPathData GetFormattedPaths(AudioServer.PathLib.Path thePath)
		{
			var pathsToStore = new List<RegularAndRegularity>();
			IReadOnlyList<AudioServer.PathLib.Path> siblingGroupedPaths = 
				FormatGroupReporterHelpers.GetSiblingGroupedPaths(thePath, out var format, out var pathImplementsEntireFormat);


			// An empty group is not treated as a failure: the error is traced and a result with an
			// empty Paths list is still returned.
			if (siblingGroupedPaths.Count > 0)
			{
				s_trace.TraceEvent(TraceEventType.Verbose,
					"GetFormattedPaths returned {0} for path {1} (Format {2}, Path implements whole format {3}",
					siblingGroupedPaths.AsString(), thePath,
					format, pathImplementsEntireFormat);

				foreach (var path in siblingGroupedPaths)
					pathsToStore.Add(new RegularAndRegularity(path.Regularity, path.Regular));
			}
			else
			{
				s_trace.TraceEvent(TraceEventType.Error,
					$"GetFormattedPaths: path {thePath} had zero formatted paths in list!");
			}

			// The format and whole-format flag come from the out parameters even when no siblings
			// were found.
			return new SiblingPathData(pathsToStore, format.GetFormatId(), pathImplementsEntireFormat);
		}

		private AudioServer.PathLib.Path GetPath(RegularAndRegularity pathRegularAndRegularity)
		{
			var path = m_pathStore.FindPath(pathRegularAndRegularity.Regularity, pathRegularAndRegularity.Regular);
			// A null from FindPath becomes an exception that includes the identifier's text.
			if (path == null)
				throw new InvalidOperationException("GetPath: Illegal path info " + pathRegularAndRegularity);
			return path;
		}

		private static readonly SeverityTraceSource s_trace =
			new SeverityTraceSource("SiblingFormattedPathPresetUtils", SourceLevels.Information);
		private readonly IStoresPaths m_pathStore;
	}
}
