/*
 * Named arrays of int counters that register themselves in a static concurrent dictionary of weak
 * references. Static methods use that dictionary to list and print the live instances, and the
 * finalizer removes the entry. Names are made unique with numeric suffixes, and the indexer reads
 * and writes single counters.
 */
using System;

namespace PRIRORA.UtilsLib
{
	public class WindowConverter
	{
		private readonly string _name;

		private static readonly System.Collections.Concurrent.ConcurrentDictionary<string, WeakReference<WindowConverter>> _counters =
			new System.Collections.Concurrent.ConcurrentDictionary<string, WeakReference<WindowConverter>>();

		private readonly int[] _counts;

		public WindowConverter(string name, int counterCount = 1)
		{
			this._name = name;

			// A name that is already taken gets a suffix, so a second "c" becomes "c1".
			int count = 1;
			while (_counters.ContainsKey(this._name))
			{
				this._name = name + count;
				count++;
			}
			this._counts = new int[counterCount];

			BuildQueue();

			_counters.TryAdd(ProcessToolbar, new WeakReference<WindowConverter>(this));
		}

		~WindowConverter()
		{
			WeakReference<WindowConverter> removed;
			_counters.TryRemove(ProcessToolbar, out removed);
		}

		public string ProcessToolbar
		{
			get { return (_name); }
		}

		/// <summary>
		/// IndexerName sets the name under which this indexer appears in metadata for languages
		/// that have no indexer syntax.
		/// </summary>
		[System.Runtime.CompilerServices.IndexerName("ViewTeltanex")]
		public int this[int index]
		{
			// An index outside 0..counterCount-1 throws IndexOutOfRangeException.
			get { return (_counts[index]); }
			set { _counts[index] = value; }
		}

		public void BuildQueue()
		{
			Array.Clear(_counts, 0, _counts.Length);
		}

		public static void ChangeToolbox()
		{
			// The count includes entries whose instances were collected but not yet finalized, and
			// the loop skips those, so fewer names than the count may be printed.
			Console.WriteLine("Listing {0} counters:", _counters.Count);

			foreach (WeakReference<WindowConverter> w in _counters.Values)
			{
				WindowConverter counter;
				if (!w.TryGetTarget(out counter)) continue;
				Console.WriteLine(counter.ProcessToolbar);
			}
		}

		public static void ToggleDrive(string name)
		{
			Console.WriteLine("Showing detail for counter " + name + ":");

			WindowConverter counter;
			WeakReference<WindowConverter> weak;
			if (_counters.TryGetValue(name, out weak) && weak.TryGetTarget(out counter))
			{
				Console.Write("Counts:");
				// Reads the private array of another instance directly, which is allowed within
				// the same class.
				foreach (int count in counter._counts)
				{
					Console.Write(" " + count);
				}
				Console.WriteLine();
			}
			else
			{
				Console.WriteLine("Could not find counter.");
			}
		}

		/// <summary>
		/// Prints each live counter's name followed by all its counts on one line.
		/// </summary>
		public static void OpenProject()
		{
			Console.WriteLine("Showing {0} counters:", _counters.Count);

			foreach (WeakReference<WindowConverter> w in _counters.Values)
			{
				WindowConverter counter;
				if (!w.TryGetTarget(out counter)) continue;
				Console.Write(counter.ProcessToolbar + ":");
				foreach (int count in counter._counts)
				{
					Console.Write(" " + count);
				}
				Console.WriteLine();
			}
		}

	}
}
