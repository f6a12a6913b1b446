/*
 * Caches health values per SysHealthInfoType and refreshes each one from a registered delegate
 * data source once its 15-second lifetime has passed. GetCachedData first checks the cache under
 * cacheSync. On a miss or expiry it calls the registered delegate under localLookupSync and stores
 * any non-null result with a new expiry. Sources must be registered through
 * RegisterLocalDataSource before a lookup can produce data, and UpdateDataCache lets callers push
 * values directly.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.CmdInterp;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.SystemHealthMonitor
{
	/// <summary>
	/// This class stores the data requested by a system. Each value is kept for a limited time,
	/// after which it is fetched again from the registered local data source.
	/// </summary>
	public class DataCache : Singleton<DataCache>
	{
		private static readonly SeverityTraceSource TS = new SeverityTraceSource("DataCache", SourceLevels.Warning);

		private readonly Dictionary<SysHealthInfoType, GetDataDelegate> localDataSourceLookup = new Dictionary<SysHealthInfoType, GetDataDelegate>();
		private readonly object localLookupSync = new object();

		private readonly Dictionary<SysHealthInfoType, SysHealthDataType> cacheLookup = new Dictionary<SysHealthInfoType, SysHealthDataType>();
		/// <summary>
		/// Holds each entry's expiry time in Stopwatch ticks, not its insertion time;
		/// UpdateDataCache sets it under the same lock as the matching cacheLookup entry.
		/// </summary>
		private readonly Dictionary<SysHealthInfoType, long> cacheTimestampLookup = new Dictionary<SysHealthInfoType, long>();
		private readonly object cacheSync = new object();

		/// <summary>
		/// An entry's lifetime is 15000 ms converted to Stopwatch ticks; an entry stored at tick T
		/// stays valid while the current timestamp is at most T plus this value.
		/// </summary>
		private static long cacheItemValid = StopwatchHelperFunctions.MillisecondsToTimestampTicks(15000);

		public delegate SysHealthDataType GetDataDelegate();

		public DataCache()
		{
			RegisterCommands();
		}

		private void RegisterCommands()
		{ 
			Interp.Instance.FindOrAddLevel("DataCache").AddCmd(new Cmd("ShowCache", "Shows stats about touch handling.", ShowCacheContents));
		}

		private void ShowCacheContents()
		{
			Console.WriteLine("Data Cache contents");

			Console.WriteLine("Local Data Sources:");
			lock (localLookupSync)
			{
				foreach (var kvp in localDataSourceLookup)
				{
					var before = Stopwatch.GetTimestamp();
					// Each source is invoked live, so the command times and prints a fresh fetch
					// rather than the cached value, and holds localLookupSync for the whole loop.
					var localData = kvp.Value();
					var elapsedMilliseconds = StopwatchHelperFunctions.TimestampTicksToMilliseconds(Stopwatch.GetTimestamp() - before);
					Console.WriteLine($" item {kvp.Key} took {elapsedMilliseconds}ms to retrieve : {localData}");
				}
			}

			Console.WriteLine("Cached Data:");
			var now = Stopwatch.GetTimestamp();
			lock (cacheSync)
			{
				foreach (var kvp in cacheLookup)
				{
					PriroraAssert.Assert(cacheTimestampLookup.TryGetValue(kvp.Key, out var cacheTimestamp), "If there is a cached value, there should be a timestamp");
					var cacheExpired = now > cacheTimestamp ? "Expired" : "valid";
					Console.WriteLine($" item {kvp.Key} is {kvp.Value}, expiry status: {cacheExpired}");
				}
			}
		}
		
		/// <summary>
		/// Worked example: a value fetched at time T is returned from the cache for a call at
		/// T+10s. A call at T+16s finds it expired, refetches from the source and restarts the
		/// 15-second lifetime. A null from the source is not cached, so the next call tries the
		/// source again.
		/// </summary>
		public SysHealthDataType GetCachedData(SysHealthInfoType dataRequest)
		{
			// Try to get cached data
			var ret = RetrieveFromDataCache(dataRequest);

			// if cached data did not exist, get the local data source
			if (ret == null)
			{
				ret = LookupLocalDataSource(dataRequest);
				if (ret != null)
				{
					TS.TraceEvent(TraceEventType.Verbose, "Got local data for {0}", dataRequest);
					// Add it to the cached
					UpdateDataCache(dataRequest, ret);
				}
			}

			return ret;
		}

		public void RegisterLocalDataSource(SysHealthInfoType dataRequest, GetDataDelegate localDataSource)
		{
			lock (localLookupSync)
			{
				if (!localDataSourceLookup.ContainsKey(dataRequest))
				{
					localDataSourceLookup.Add(dataRequest, localDataSource);

					TS.TraceEvent(TraceEventType.Verbose, $"Registered local data source for {dataRequest}");
				}
				else
				{
					// A second registration for the same type leaves the first delegate in place.
					PriroraAssert.Fail($"Existing LocalDataSource found when registering LocalDataSource for {dataRequest}");
				}
			}
		}

		private SysHealthDataType LookupLocalDataSource(SysHealthInfoType nameToken)
		{
			lock (localLookupSync)
			{
				if (localDataSourceLookup.TryGetValue(nameToken, out var getData))
				{
					// The delegate runs while localLookupSync is held, so registrations and other
					// source lookups wait until it returns.
					return getData();
				}
				TS.TraceEvent(TraceEventType.Verbose, 0, "No entry for {0} in local datacache.", nameToken);
				return null;
			}
		}

		private SysHealthDataType RetrieveFromDataCache(SysHealthInfoType nameToken)
		{
			lock (cacheSync)
			{
				if (!cacheLookup.TryGetValue(nameToken, out var iResult))
				{
					return null;
				}

				PriroraAssert.Assert(cacheTimestampLookup.TryGetValue(nameToken, out var timestamp), "If there is a cached value, there should be a timestamp");
				
				// A stale entry is not removed; it stays until a later UpdateDataCache overwrites
				// it.
				if (Stopwatch.GetTimestamp() > timestamp)
				{
					// stale cache
					TS.TraceEvent(TraceEventType.Information, 0, $"Cached value for {nameToken} was {iResult} but has exceeded cache timeout.");

					return null;
				}

				TS.TraceEvent(TraceEventType.Verbose, 0, "Retrieved cached value {0} for request {1} within expiry timestamp.", iResult, nameToken);
				return iResult;
			}
		}
		
		public void UpdateDataCache(SysHealthInfoType requestType, SysHealthDataType priroraData)
		{
			// Error values only get an extra trace here; they are cached and expire like any other
			// value.
			if (priroraData as SysHealthErrorData is SysHealthErrorData errorData)
			{
				TS.TraceEvent(TraceEventType.Verbose, 0, "Updating DataCache with an an error value '{0}' for cache for {1}.", errorData.ErrorString, requestType);
			}
				
			lock (cacheSync)
			{
				cacheLookup[requestType] = priroraData;
				cacheTimestampLookup[requestType] = Stopwatch.GetTimestamp() + cacheItemValid;
			}

			TS.TraceEvent(TraceEventType.Verbose, 0, "Updating DataCache value {0} to cache for {1}.", priroraData, requestType);
		}

	}
}
