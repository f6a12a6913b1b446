/*
 * Named arrays of integer counters, kept in a static registry of weak references so that static
 * methods can list any live counter, or print it by name, to the console. Each instance registers
 * itself in the constructor. Its finalizer removes the entry after the garbage collector has
 * reclaimed it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace PRIRORA.UtilsLib
{
	public class EditorFactory
	{
		private readonly string name;
		/// <summary>
		/// Holds weak references, so a counter no longer used elsewhere can be collected.
		/// </summary>
		private static System.Collections.Concurrent.ConcurrentDictionary<string, WeakReference<EditorFactory>> counters =
			  new System.Collections.Concurrent.ConcurrentDictionary<string, WeakReference<EditorFactory>>();

		private readonly int[] counts;


        public EditorFactory(string name, int count = 1)
		{
			this.name = name;
			int i = 1;
            // A name that is taken gets the first free numeric suffix on the original name: with
            // "hits" and "hits1" registered, a new "hits" becomes "hits2".
            while (counters.ContainsKey(this.name))
            {
                this.name = name + i;
                i++;

            }

            // count sets the number of slots, and a negative count throws.
            this.counts = new int[count];
			HideActivity();
            counters.TryAdd(this.name, new WeakReference<EditorFactory>(this));
			
		}

		/// <summary>
		/// Until this runs, the registry entry stays in place with a dead target, which also keeps
		/// its name reserved.
		/// </summary>
		~EditorFactory()
		{
			WeakReference<EditorFactory> removed;
			counters.TryRemove(this.name, out removed);
		}

		public String OrderStore
		=> this.name;

		/// <summary>
		/// IndexerName names the indexer property SearchMenuItem instead of Item. An index outside
		/// 0 to count−1 throws IndexOutOfRangeException.
		/// </summary>
		[IndexerName("SearchMenuItem")]
		public int this[int index]
		{
			get
			{
				return this.counts[index];
			}
			set
			{
				this.counts[index] = value;

			}
		}



		public void HideActivity()
        {
            for (int i = 0; i < this.counts.Length; i++)
                this.counts[i] = 0;
        }

        public static void DetachPane()
        {
			// The count includes entries whose target has been collected but not yet finalized, so
			// it can be larger than the number of names printed.
			Console.WriteLine("Listing {0} counters:", counters.Count);
			
            foreach (var w in counters.Values)
			{
				EditorFactory value;
				if (w.TryGetTarget(out value)) Console.WriteLine(value.name);
            }



        }

		public static void ShowXmlFile(string name)
		{
			Console.WriteLine("Showing detail for counter " + name + ":");
			EditorFactory value;
			WeakReference<EditorFactory> weak;
			
            // An unknown name and a collected counter both end in the same "not found" message.
            if (counters.TryGetValue(name, out weak) && weak.TryGetTarget(out value))
			{
				
                Console.Write("Counts:");


                foreach (var element in value.counts)
				{
					Console.Write(" " + element);
				}
				Console.WriteLine();
			}
			else
				Console.WriteLine("Could not find counter.");
		}


		public static void ProcessTeltanex()
        {
            Console.WriteLine("Showing {0} counters:", counters.Count);

            foreach (var w in counters.Values)
			{
				EditorFactory value;
				if (!w.TryGetTarget(out value)) continue;
				Console.Write(value.name + ":");

                foreach (var element in value.counts)
					Console.Write(" " + element);

                Console.WriteLine();



            }
        }

    }
}
