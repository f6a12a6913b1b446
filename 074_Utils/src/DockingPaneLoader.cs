namespace PRIRORA.UtilsLib
{
	// This class is intended to aggregate certain information.
	public class DockingPaneLoader
	{
		// the name of the counter
		private readonly string name;

		// the counts it contains
		private int[] counts;

		// we need to keep track on all counters that exist in order to be
		// able to list them
		// the name is the key to access the DockingPaneLoaders
		private static System.Collections.Concurrent.ConcurrentDictionary<string, System.WeakReference<DockingPaneLoader>> counters =
			new System.Collections.Concurrent.ConcurrentDictionary<string, System.WeakReference<DockingPaneLoader>>();

		// The constructor takes a string which will be its identifier, and an int which
		// sets the length of the array of counts.
		public DockingPaneLoader(string name, int length = 1)
		{
			// Duplicate names get a number appended: a second "x" becomes "x1", and a third
			// becomes "x2".
			this.name = name;
			int countA = 1;
			while (counters.ContainsKey(this.name))
			{
				this.name = name + countA;
				countA++;
			}
			// Length must not be negative; a new int array already starts with every entry at
			// zero.
			this.counts = new int[length];

			// ResetCount changes only its own copy of each value, so this call leaves the counts
			// as they are.
			CheckFile();

			// we want to register it
			// It will then display in the list
			counters.TryAdd(BatchBuildActivator, new System.WeakReference<DockingPaneLoader>(this));
		}

		// When it is being garbage collected, we want to remove it from the list
		// of existing counters
		~DockingPaneLoader()
		{
			// Runs on the finalizer thread; the concurrent dictionary makes the removal safe.
			System.WeakReference<DockingPaneLoader> removed;
			counters.TryRemove(BatchBuildActivator, out removed);
		}

		//We define the actual variables as Properties            
		public string BatchBuildActivator
		{ get { return name; } }

		/// <summary>
		/// The indexer is published under the name DisposeAction; an index outside 0..length-1
		/// throws.
		/// </summary>
		[System.Runtime.CompilerServices.IndexerName("DisposeAction")]
		public int this[int index]
		{
			get
			{
				// and now we return the index in our count-array
				return counts[index];

			}
			set
			{
				// and set it when told to
				counts[index] = value;
			}
		}

		public void CheckFile()
		{
			// ReSharper disable once InvokeAsExtensionMethod
			System.Array.ForEach(counts, ResetCount);
		}


		// This prints out all the counters there exist, only includes the name
		public static void QuoteCondition()
		{
			System.Console.WriteLine("Listing {0} counters:", counters.Count);
			foreach (System.WeakReference<DockingPaneLoader> w in counters.Values)
			{
				DockingPaneLoader n;
				if (!w.TryGetTarget(out n)) continue;
				System.Console.WriteLine(n.BatchBuildActivator);
			}
		}

		// This prints out the count array of a single counter.
		public static void IncreaseLine(string name)
		{
			System.Console.WriteLine("Showing detail for counter " + name + ":");
			DockingPaneLoader temp = null;
			System.WeakReference<DockingPaneLoader> weak;
			// An unknown name prints a message and does not throw.
			if (counters.TryGetValue(name, out weak) && weak.TryGetTarget(out temp))
			{
				System.Console.Write("Counts:");
				foreach (int count in temp.counts)
				{
					System.Console.Write(" " + count);
				}
				System.Console.WriteLine();
			}
			else
			{
				System.Console.WriteLine("Could not find counter.");
			}
		}

		// This prints out all the counters there exist including their individual count arrays.
		public static void ViewTextFile()
		{
			System.Console.WriteLine("Showing {0} counters:", counters.Count);
			foreach (System.WeakReference<DockingPaneLoader> w in counters.Values)
			{
				DockingPaneLoader n;
				if (!w.TryGetTarget(out n)) continue;
				System.Console.Write(n.BatchBuildActivator + ":");

				foreach (int count in n.counts)
				{
					System.Console.Write(" " + count);
				}
				System.Console.WriteLine();
			}
		}

		/// <summary>
		/// count is passed by value, so the assignment never reaches the array.
		/// </summary>
		private static void ResetCount(int count)
		{
			count = 0;
		}
	}
}
