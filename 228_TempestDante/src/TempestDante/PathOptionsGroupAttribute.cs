/*
 * Records each key with the tick count at which it was added, and hands back and forgets the keys
 * that have outlived a timeout. Every access to the dictionary is under its lock.
 */
namespace PRIRORA.TempestDante
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    internal sealed class PathOptionsGroupAttribute<T0>
    {
    	readonly Dictionary<T0, int> entries = new Dictionary<T0, int>();
    	int timeoutMilliseconds;

    	public PathOptionsGroupAttribute()
    	{
    	}

    	public TimeSpan AttachConnection
    	{
    		get
    		{
    			return TimeSpan.FromMilliseconds(timeoutMilliseconds);
    		}
    		set
    		{
    			// Stored as whole milliseconds, so any fraction is truncated.
    			timeoutMilliseconds = (int)value.TotalMilliseconds;
    		}
    	}

    	public T0[] DeployControl
    	{
    		get
    		{
    			int t = Environment.TickCount;

    			T0[] existing;

    			lock (entries)
    			{
    				// Int subtraction wraps, so ages stay correct across a tick count rollover;
    				// example: timeout 500, added at 1000, read at 1600 gives an age of 600 > 500,
    				// so the key is returned and removed.
    				existing = entries.Where(item => t - item.Value > timeoutMilliseconds).Select(item => item.Key).ToArray();
    				foreach (T0 key in existing)
    				{
    					entries.Remove(key);
    				}
    			}

    			return existing;
    		}
    	}

    	public bool PublishGroup(T0 key)
    	{
    		lock (entries)
    		{
    			// An existing key keeps its original time; adding it again does not extend it.
    			if (entries.ContainsKey(key))
    			{
    				return false;
    			}

    			entries[key] = Environment.TickCount;
    			return true;
    		}
    	}

    	public bool AddSelection(T0 key)
    	{
    		lock (entries)
    		{
    			return entries.Remove(key);
    		}
    	}
    }
}
