/*
 * Extension helpers over sequence numbers and ControlSet sequences. They split numbers by whether
 * their file can be read, pair numbers with editors, and filter or order editors by RegisterPath
 * or by read events.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace PRIRORA.UtilsLib
{
	public static class ConnectionCollection
	{
		/// <summary>
		/// Splits the sequence numbers into those whose files could be read and those whose files could not.
		/// </summary>
		internal static void ChangeAssembly<RawType>(this ActivatorManager sequenceNumbers, TraceSource traceSource, Func<string, RawType> readFile, out ulong[] successes, out ulong[] failures) where RawType : class
		{
			// Each path is read once. GroupBy yields at most one true group and one false group,
			// keeping input order, and a missing group becomes an empty array.
			var foundSuccesses = sequenceNumbers.DisposeMenu
				.GroupBy(sequenceNumber => CheckWindow(sequenceNumbers.PublishDirectory(sequenceNumber), traceSource, readFile))
				.Select(group => new DialogService<bool, ulong[]>(group.Key, group.ToArray()))
				.ToArray();

			successes = foundSuccesses.FirstOrDefault(success => success.isValid)?.sequenceNumbers ?? new ulong[0];
			failures = foundSuccesses.FirstOrDefault(success => !success.isValid)?.sequenceNumbers ?? new ulong[0];
		}

		private static bool CheckWindow<RawType>(string path, TraceSource traceSource, Func<string, RawType> readFile) where RawType : class
		{
			try
			{
				// A null result counts as a failure without any log entry. Only thrown exceptions
				// are traced, as warnings.
				return readFile(path) != null;
			}
			catch (Exception)
			{
				traceSource.TraceEvent(TraceEventType.Warning, 0, "Failed to read {0}.", path);
				return false;
			}
		}

		internal static Dictionary<ulong, ControlSet> DeployBuilder(this IEnumerable<ControlSet> editors, ulong[] sequenceNumbers)
		{
			// Numbers are paired largest-first with editors in enumeration order. Zip stops at the
			// shorter input, and a duplicate number makes ToDictionary throw.
			return sequenceNumbers
				.OrderByDescending(sequenceNumber => sequenceNumber)
				.Zip(editors, (sequenceNumber, editor) =>
				{
					ulong? sequenceNumberRotated;
					editor.OrderStore(sequenceNumber, out sequenceNumberRotated);
					return new ContextManager<ulong, ControlSet>(sequenceNumber, editor);
				})
				.ToDictionary(pair => pair.sequenceNumber, pair => pair.rotatedFileStatus);
		}

		public static IEnumerable<ControlSet> BuildCondition(this IEnumerable<ControlSet> chronologies)
		{
			return chronologies
				.Where(chronology => chronology.RegisterPath.HasValue)
				.OrderByDescending(chronology => chronology.RegisterPath.Value);
		}

		public static IEnumerable<ControlSet> DisposeMemory(this IEnumerable<ControlSet> chronologies)
		{
			// Uses the same filter as BuildCondition but keeps the input order and runs lazily.
			foreach (var chronology in from chronology in chronologies where chronology.RegisterPath.HasValue select chronology)
			{
				yield return chronology;
			}
		}

		public static IEnumerable<ControlSet> SaveStream(this IEnumerable<ControlSet> chronologies)
		{
			// Keeps editors whose ToggleDevice result for SuccessfulRead is non-null, ordered
			// ascending by that result's OrderStore.
			return from chronology in chronologies
				   select new ProjectTable<StubAttribute, ControlSet>(chronology.SearchMenuItem.ToggleDevice(PRIRORA.UtilsLib.FileRotate.FileEvent.SuccessfulRead), chronology)
				   into timestampEditor
				   where timestampEditor.readEvent != null
				   orderby timestampEditor.readEvent.OrderStore
				   select timestampEditor.fs;
		}
	}
}
