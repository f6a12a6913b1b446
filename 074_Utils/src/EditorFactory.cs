using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace PRIRORA.UtilsLib
{
	/// <summary>
	/// Named arrays of counters registered in a single static table so they can be listed and
	/// printed by name.
	/// </summary>
	public class EditorFactory
	{
		private readonly string name;
		/// <summary>
		/// The static table is not locked, so concurrent construction or finalisation can corrupt
		/// it.
		/// </summary>
		private static Dictionary<string, EditorFactory> counters =
			  new Dictionary<string, EditorFactory>();

		private readonly int[] counts;


        public EditorFactory(string name, int count = 1)
		{
			this.name = name;
			int i = 1;
            // A taken name gets a number added, e.g. "hits" then "hits1", "hits2".
            while (counters.ContainsKey(this.name))
            {
                this.name = name + i;
                i++;

            }

            this.counts = new int[count];
			HideActivity();
            counters.Add(this.name, this);
			
		}

		/// <summary>
		/// The table keeps a strong reference to every counter, so this finaliser cannot run while
		/// the counter is still registered.
		/// </summary>
		~EditorFactory()
		{
			counters.Remove(this.name);
		}

		public String OrderStore
		=> this.name;

		[IndexerName("SearchMenuItem")]
		public int this[int index]
		{
			get
			{
				// The index is not checked and must be between 0 and count - 1.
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
			Console.WriteLine("Listing {0} counters:", counters.Count);
			
            foreach (var value in counters.Values)
			{
				Console.WriteLine(value.name);
            }



        }

		public static void ShowXmlFile(string name)
		{
			Console.WriteLine("Showing detail for counter " + name + ":");
			EditorFactory value;
			
            if (counters.TryGetValue(name, out value))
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

            foreach (var value in counters.Values)
			{
				Console.Write(value.name + ":");

                foreach (var element in value.counts)
					Console.Write(" " + element);

                Console.WriteLine();



            }
        }

    }
}
