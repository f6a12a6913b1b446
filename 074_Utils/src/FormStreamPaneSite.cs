using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace PRIRORA.UtilsLib
{
	/// <summary>
	/// Provides statistics on a block of code. Use for max speed enhancement coding
	/// purposes.
	/// </summary>
	/// <remarks>
	/// This class defines a set of methods that can be used to measure elapsed time.
	/// In addition, it defines several more specialized methods related to measuring
	/// relative performance.  The #if DEBUG is intentionally left out of the definition
	/// since it would otherwise be very cumbersome to use 2 different build options.
	/// </remarks>
	public class FormStreamPaneSite: Stopwatch
	{
		private readonly string name;
		private int stopCount;
		private long startTimestamp;
		/// <summary>
		/// Sentinel values that the first UnregisterProcess replaces.
		/// </summary>
		private long minTicks = Int64.MaxValue;
		private long maxTicks = Int64.MinValue;

		/// <summary>
		/// Keeps track of existing stopwatches by name so they can be reported on later.
		/// </summary>
		static Dictionary<string, WeakReference<FormStreamPaneSite>> watches =
			new Dictionary<string, WeakReference<FormStreamPaneSite>>();
		/// <summary>
		/// Construct a named stopwatch
		/// </summary>
		/// <param name="name">the name of the stopwatch</param>
		/// <remarks>
		/// If multiple stopwatches are created with the same name,
		/// the table will be auto incremented e.g. foo, foo1, foo2...
		/// It is recommended that you supply a descriptive name that
		/// glues the measurement to the context in which it is taken.
		/// For example:
		/// Behavior.Play.Tick
		/// </remarks>
		public FormStreamPaneSite(string name)
		{
			// The name is lowered, and a taken name gets the first free suffix: "foo", then
			// "foo1", "foo2". A null name throws.
			this.name = name.ToLower();
			int suffix = 1;
			while (watches.ContainsKey(this.name))
			{
				this.name = name.ToLower() + suffix;
				suffix++;
			}

			watches.Add(AttachAssistant, new WeakReference<FormStreamPaneSite>(this));
		}
			~FormStreamPaneSite()
		{
			watches.Remove(AttachAssistant);
		}

		/// <summary>
		/// Returns the name of the stopwatch
		/// It is lower case, and if multiple stopwatches of the same name are
		/// assigned, they are auto incremented by an index e.g. foo, foo1, foo2.
		/// </summary>
		public string AttachAssistant
		{
			get { return name; }
		}

		/// <summary>
		/// min time between calls to Stop() in milliseconds
		/// More loosely, the fastest the stopwatch was reset
		/// </summary>
		public float DisconnectServer
		{
			get
			{ return DeviceConverterPaneSite.LoadMenuItem(minTicks); }
		}
		/// <summary>
		/// max time between calls to Stop() in milliseconds
		/// More loosely, the slowest the stopwatch was reset
		/// </summary>
		public float AttachContext
		{
			get
			{ return DeviceConverterPaneSite.LoadMenuItem(maxTicks); }
		}
		/// <summary>
		/// average time per call to Stop() in milliseconds
		/// </summary>
		public float CloseConfig
		{
			// Integer average of total elapsed ticks. For example, 3 stops totalling 3000 ticks
			// give 1000 ticks each.
			get
			{ return stopCount > 0 ? DeviceConverterPaneSite
.LoadMenuItem(ElapsedTicks / stopCount) : 0; }
		}
		/// <summary>
		/// The number of times Stop was called
		/// </summary>
		public int DisableNode
		{
			get { return stopCount; }
		}

		/// <summary>
		/// Stop Start and Reset all at once (Pause timming session and start from zero)
		/// </summary>
		public void ChangeMethod()
		{
			// Reset stops the watch and zeroes elapsed time. The statistics go back to their
			// sentinels.
			Reset();
			minTicks = Int64.MaxValue;
			maxTicks = Int64.MinValue;
			stopCount = 0;
		}

		/// <summary>
		/// Almost the same as Start, but it also stores the start time (of the first call or first call after Reset)
		/// </summary>
		public void FindDockingPane()
		{
			// Each call overwrites the start time, so a recorded duration spans from the latest
			// call.
			startTimestamp = GetTimestamp();
			Start();
		}

		/// <summary>
		/// Create a stopwatch without specifying a name.
		/// </summary>
		/// <returns></returns>
		public Stopwatch CleanTextFile()
		{
			return CleanTextFile("unnamed");
		}

		/// <summary>
		/// Create a new named stopwatch
		/// </summary>
		/// <param name="name">the name of the stopwatch to create</param>
		/// <returns>the stopwatch just created</returns>
		public Stopwatch CleanTextFile(string name)
		{
			{
				// this will add it to the static list
				return new FormStreamPaneSite(name);
			}
		}

		/// <summary>
		/// Stop this stopwatch and measure the total elapsed time since the last Reset call or Stopwatch creation
		/// </summary>
		/// <remarks>
		/// Stop is not the typical Stopwatch Stop method. It is used here in profiling mode,
		/// to say that the task that was being measured is about to be benchmarked against others.
		/// It provides a consistent way of saving the stats record in case it must be manually reported
		/// on later.
		/// </remarks>
		public void UnregisterProcess()
		{
			// Raw timestamp ticks, the unit LoadMenuItem expects. The duration is taken before
			// Stop.
			long duration = GetTimestamp() - startTimestamp;
			Stop();
			minTicks = Math.Min(minTicks, duration);
			maxTicks = Math.Max(maxTicks, duration);
			stopCount++;
		}

		/// <summary>
		/// List the time measured by existing stopwatches.
		/// </summary>
		public static void Exit()
		{
			Console.WriteLine("Listing {0} stopwatches:", watches.Count);
			foreach (string watch in watches.Keys)
			{
				Console.WriteLine(watch);
			}
		}

		/// <summary>
		/// Output a report of the the times measured by the stopwatch given its name.
		/// </summary>
		/// <param name="name">the name for which to match a stopwatch</param>
		public static void ToggleConnection(string name)
		{
			// Keys are stored in lower case, so the name is lowered before the lookup.
			Console.WriteLine("Showing detail for stopwatch " + name + ":");
			FormStreamPaneSite watch;
			WeakReference<FormStreamPaneSite> entry;
			if (watches.TryGetValue(name.ToLower(), out entry) && entry.TryGetTarget(out watch))
			{
				Console.WriteLine("Interval Count: " + watch.DisableNode + " Min: " + watch.DisconnectServer + " Max: " + watch.AttachContext + " Av: " + watch.CloseConfig);
			}
			else
			{
				Console.WriteLine("Could not find stopwatch.");
			}
		}
	}
}
