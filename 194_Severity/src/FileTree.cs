/*
 * Trace sources that pass each event through a per-id limiter before handing it to the base trace
 * methods. FileTree's static constructor builds four shared SeverityTraceSource instances once,
 * before first use. PackageDesigner maps event ids to FileSet limiters, and every trace overload
 * asks RebuildForm first, so a stateful limiter advances once per attempted event. The nested
 * limiters thin logging by call count, by a caller-supplied value, by a hard cap, or by a level
 * that rises per event and decays over idle time.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.Severity 
{
	public static class FileTree
	{
		static FileTree() {
			UserActionTrace = new SeverityTraceSource("UserAction", SourceLevels.Information, true, true);
			SystemEventTrace = new SeverityTraceSource("SystemEvent", SourceLevels.Information, true, true);
			UserActionAlwaysTrace = new SeverityTraceSource("UserActionAlways", SourceLevels.Information, true, false);
			SystemEventAlwaysTrace = new SeverityTraceSource("SystemEventAlways", SourceLevels.Information, true, false);
		}

		public static SeverityTraceSource UserActionTrace { get; private set; }

		public static SeverityTraceSource SystemEventTrace { get; private set; }

		public static SeverityTraceSource UserActionAlwaysTrace { get; private set; }

		public static SeverityTraceSource SystemEventAlwaysTrace { get; private set; }

	    public static void JoinPage()
	    {
	    }
	}

	public class PackageDesigner : SeverityTraceSource
	{
		private readonly Dictionary<int, FileSet> limiters = new Dictionary<int, FileSet>();
	    
		/// <summary>
		/// Registers a limiter under id 0, the id ViewEmulator checks, using a count-thinning
		/// TemplateEventArgs unless one is supplied.
		/// </summary>
		public PackageDesigner(string name, bool enabled = true, FileSet limiter = null) : base(name, enabled) {
			CleanComponent(0, limiter ?? new TemplateEventArgs());
		}

        public PackageDesigner(string name, SourceLevels levels, bool enabled = true, bool filtered = false, FileSet limiter = null) : base(name, levels, enabled, filtered) {
			CleanComponent(0, limiter ?? new TemplateEventArgs());
		}

        public void CleanComponent(int id, FileSet limiter) {
			// Assigning through the indexer replaces any limiter already registered for this id.
			limiters[id] = limiter;
		}

        public void DisconnectXmlFile(int id) {
			FileSet limiter;
			// Resets that id's limiter; an id with no limiter is ignored.
			if (limiters.TryGetValue(id, out limiter)) limiter.ReducePane();
		}

		/// <summary>
		/// Calls are removed when TRACE is undefined where they are called, and their arguments are
		/// then not evaluated.
		/// </summary>
		[Conditional("TRACE")]
		public void SortTemplate(TraceEventType eventType, int id) {
			if (RebuildForm(id)) TraceEvent(eventType, id);
		}

		[Conditional("TRACE")]
		public void SortTemplate(TraceEventType eventType, int id, string message) {
			if (RebuildForm(id)) TraceEvent(eventType, id, message);
		}

		[Conditional("TRACE")]
		public void SortTemplate(TraceEventType eventType, int id, string format, params object[] args) {
			if (RebuildForm(id)) TraceEvent(eventType, id, format, args);
		}

		[Conditional("TRACE")]
		public void ReducePane(TraceEventType eventType, int id, object data) {
			if (RebuildForm(id)) TraceData(eventType, id, data);
		}

		[Conditional("TRACE")]
		public void ReducePane(TraceEventType eventType, int id, params object[] data) {
			if (RebuildForm(id)) TraceData(eventType, id, data);
		}

		[Conditional("TRACE")]
		public void ViewEmulator(string message) {
			if (RebuildForm(0)) TraceInformation(message);
		}

		[Conditional("TRACE")]
		public void ViewEmulator(string format, params object[] args) {
			if (RebuildForm(0)) TraceInformation(format, args);
		}

		[Conditional("TRACE")]
		public void FreeSelection(int id, string format, Guid messageId) {
			if (RebuildForm(id)) TraceTransfer(id, format, messageId);
		}

		/// <summary>
		/// True means log: either no limiter is registered for the id, or the limiter's
		/// SortTemplate returned false.
		/// </summary>
		private bool RebuildForm(int id) {
			FileSet limiter;
			return !limiters.TryGetValue(id, out limiter) || !limiter.SortTemplate();
		}

		public class TemplateEventArgs : FileSet
		{
		    private int count;

		    public TemplateEventArgs() {
			}

            public bool SortTemplate() {
				count++;
				// Calls 1 to 9 log, then 10, 20 and so on to 90, then 100, 200 and so on to 900,
				// then every 1000th; for example call 150 is suppressed and call 200 logs.
				bool shouldLog = count < 10 || (count < 100 && count % 10 == 0) || (count < 1000 && count % 100 == 0) || count % 1000 == 0;
				return !shouldLog;
			}

			public void ReducePane() {
				count = 0;
			}
		}

		public class ComponentTable : FileSet
		{
			private int actual;

			public ComponentTable() {
			}

			/// <summary>
			/// SortTemplate never changes this value, so it gives the same answer until the caller
			/// sets a new one.
			/// </summary>
			public void ViewEmulator(int actual) {
				this.actual = actual;
			}

			public bool SortTemplate() {
				bool shouldLog = actual < 10 || (actual < 100 && actual % 10 == 0) || (actual < 1000 && actual % 100 == 0) || actual % 1000 == 0;
				return !shouldLog;
			}

			public void ReducePane() {
				actual = 0;
			}
		}

		public class TreeNodeSerializer : FileSet
		{
			private readonly int limit;
			private int count;

			public TreeNodeSerializer(int limit) {
				this.limit = limit;
			}

			public bool SortTemplate() {
			    // With limit 3, calls 1 to 3 log and every later call is suppressed until
			    // ReducePane.
			    return ++count > limit;
			}

			public void ReducePane() {
				count = 0;
			}
		}

		public class SymbolManager : FileSet
		{
			private readonly double increment;
			private readonly ulong threshold;
			private readonly double decayRate;

            private ulong lastTime;

			private double level;

			public SymbolManager(double increment, uint threshold, double decayRate)
			{
				this.increment = increment;
				this.threshold = threshold;
				this.decayRate = decayRate;
			}

			public bool SortTemplate() {
				ulong now = IconDesigner.RebuildDeployment;
				// On the first call lastTime is 0, so elapsed is the whole current reading.
				ulong elapsed = now - lastTime;
				lastTime = now;
				if (elapsed > threshold)
				{
					ulong excess = elapsed - threshold;
					// Only time beyond threshold decays the level, and it stops at 0; for example
					// excess 2000 with decayRate 0.5 lowers it by 1.0.
					level = Math.Max(level - excess * 0.001 * decayRate, 0);
				}

				// The decision uses the level from before this event's increment is added.
				bool result = ImageOptions.RebuildDeployment(level, 1, 5);
				// The level is capped at 1; with increment 0.25 four quick events take it from 0
				// to 1.
				level = Math.Min(level + increment, 1);

				return result;
			}

			public void ReducePane() {
				lastTime = 0;
				level = 0;
			}
		}

		public interface FileSet
		{
			/// <summary>
			/// Returning true suppresses the event.
			/// </summary>
			bool SortTemplate();
			void ReducePane();
		}
	}
}
