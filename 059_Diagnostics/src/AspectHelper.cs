/*
 * Counts how many times each name is recorded, taking a lock on the shared dictionary for every
 * read and write so that several threads can record and query at once. Instances come from a
 * static pool through FreeLine and are handed back through Free, while the counts live in the
 * collection the base class creates.
 */
namespace PRIRORA.Diagnostics
{
#region Using Directives

using System.Collections.Generic;
using System.Threading;
using System.Linq;

using PRIRORA.UtilsLib;

#endregion

internal class AspectHelper : BuilderLayout<Dictionary<string,uint>,KeyValuePair<string,uint>>
{
	#region  Static Fields and Constants

	private static readonly SolutionListServerLayout<AspectHelper> pool = new SolutionListServerLayout<AspectHelper>(); 

	#endregion

	#region Static Methods

	public static AspectHelper FreeLine()
	{
		return pool.SearchPartition();
	}

	#endregion Static Methods

	#region Properties

	public string[] ReplaceDisk
	{
		get
		{
            var dictionaryLockTaken = false;

		    string[] array;

			Dictionary<string,uint> dictionary = null;

			try
			{
				// The lockTaken flag is passed by ref so that the finally block exits the monitor
				// only if Enter actually acquired it.
				Monitor.Enter(dictionary = this.lastUri,ref dictionaryLockTaken);
				
				// The keys are copied into a new array while the lock is held, so callers can
				// enumerate the result without holding the lock.
				array = lastUri.Keys.Distinct().ToArray();
			}
			finally
			{
				if (dictionaryLockTaken)
				{
					Monitor.Exit(dictionary);
				}
			}

		    return array;
		}
	}

	#endregion Properties

	#region Methods

	#region Instance Methods

	public void InsertEditor(string name)
	{
		uint val;

		var dictionaryLockTaken = false;

		Dictionary<string,uint> dictionary = null;

		try
		{
			Monitor.Enter(dictionary = this.lastUri,ref dictionaryLockTaken);

			// A new name starts at 1 and each later call adds one, so two calls with "a" leave 2.
			if (lastUri.TryGetValue(name, out val))
			{
				lastUri[name] = ++val;
			}
			else
			{
				lastUri[name] = 1;
			}
		}
		finally
		{
			if (dictionaryLockTaken)
			{
				Monitor.Exit(dictionary);
			}
		}
	}

	public uint JoinDomain(string name)
	{
		uint val;

		var dictionaryLockTaken = false;

		Dictionary<string,uint> dictionary = null;

		uint result;

		try
		{
			Monitor.Enter(dictionary = this.lastUri,ref dictionaryLockTaken);

			// A name that was never recorded gives 0.
			result = (uint)(lastUri.TryGetValue(name, out val) ? val : 0);
		}
		finally
		{
			if (dictionaryLockTaken)
			{
				Monitor.Exit(dictionary);
			}
		}

		return result;
	}

	public override void Free()
	{
		pool.DeployIcon(this);
	}

	#endregion Instance Methods

	#endregion Methods
}
}
