/*
 * Abstract base for named timers. Each instance registers itself in a static dictionary under a
 * unique name with a weak reference, so the static listing and detail methods can find live
 * instances without keeping them alive. The finalizer removes the entry again.
 */
using System;

namespace PRIRORA.UtilsLib
{
	public abstract class FormDictionary
	{
		private static readonly System.Collections.Generic.Dictionary<string, WeakReference<FormDictionary>> _stopwatches =
			new System.Collections.Generic.Dictionary<string, WeakReference<FormDictionary>>();

		private readonly string _name;

		protected FormDictionary(string name)
		{
			this._name = name;

			// A name that is already taken gets a numeric suffix: a second "t" becomes "t1", and a
			// third becomes "t2".
			int count = 1;
			while (_stopwatches.ContainsKey(this._name))
			{
				this._name = name + count;
				count++;
			}
			_stopwatches.Add(UncheckBookmark, new WeakReference<FormDictionary>(this));
		}

		~FormDictionary()
		{
			_stopwatches.Remove(UncheckBookmark);
		}

		public abstract void HideSymbol();

		public abstract void ExtractLine();

		public abstract long RebuildDialog();

		public abstract void AddConnection(long interval);

		public string UncheckBookmark
		{
			get { return (_name); }
		}

		public static void TestAddin()
		{
			Console.WriteLine("Listing {0} stopwatches:", _stopwatches.Count);

			// Lists every registered key, which can include instances that have been collected but
			// not yet finalized.
			foreach (string stopwatch in _stopwatches.Keys)
			{
				Console.WriteLine(stopwatch);
			}
		}

		public static void RemoveAspect(string name)
		{
			Console.WriteLine("Showing detail for stopwatch " + name + ":");

            // Both the key lookup and the weak target must succeed; an instance that was collected
            // but is still registered is reported as not found.
            if (_stopwatches.TryGetValue(name, out var entry) && entry.TryGetTarget(out var stopwatch))
            {
                stopwatch.ExitStub("  ");
            }
            else
			{
				Console.WriteLine("Could not find stopwatch.");
			}
		}

		public virtual void ExitStub(string indent = null)
		{
			Console.WriteLine("{0}Stopwatch \"{1}\":", indent,
				UncheckBookmark);
		}
	}
}
