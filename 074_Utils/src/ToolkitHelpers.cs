/*
 * Collects general helpers: a DataTable that raises collection-change notifications, named
 * counters and stopwatches kept in static weak-reference registries for console reporting, clamp
 * and wrap arithmetic, disposable tokens for ReaderWriterLockSlim, an immutable distinct-valued
 * collection, a property-changed base class, a stage progress tracker and a lock-guarded
 * reflection cache. Counters and stopwatches register under a unique name in their constructors,
 * and their finalizers remove them, so the static reports only find instances not yet finalized.
 * AttributeExtensions reads attributes through one shared ReflectionCache, which fills itself
 * lazily under upgradeable read locks. Stopwatch intervals are measured in Stopwatch timestamp
 * ticks.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using Options;

namespace PRIRORA.UtilsLib
{
	// DataTable that raises CollectionChanged when rows are added, deleted
	// or cleared, so that WPF ItemsCollection is updated properly.

	public class ObservableDataTable : DataTable, INotifyCollectionChanged, System.Collections.IList
	{
		/// <summary>
		/// Every change below is reported as Reset, never as Add or Remove with items, so a
		/// listener must re-read the whole list after each event.
		/// </summary>
		public event NotifyCollectionChangedEventHandler CollectionChanged;

		protected override void OnRemoveColumn(DataColumn column)
		{
			base.OnRemoveColumn(column);
			OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
		}

		protected override void OnRowDeleted(DataRowChangeEventArgs e)
		{
			base.OnRowDeleted(e);
			OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
		}

		/// <summary>
		/// A row is reported once it is added to Rows, not when NewRow creates it.
		/// </summary>
		protected override void OnRowChanged(DataRowChangeEventArgs e)
		{
			// Only DataRowAction.Add raises an event; edits, commits and rollbacks of existing
			// rows leave listeners unnotified.
			base.OnRowChanged(e);
			if (e.Action == DataRowAction.Add)
				OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
		}

		protected override void OnTableCleared(DataTableClearEventArgs e)
		{
			base.OnTableCleared(e);
			OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
		}

		#region Private stuff

		protected virtual void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
		{
			// Copying the delegate to a local first means a handler removed on another thread
			// between the null check and the call cannot cause a null reference.
			var changed = CollectionChanged;
			if (changed != null)
				changed(this, e);
		}

		#region IEnumerable, ICollection, IList

		void System.Collections.ICollection.CopyTo(Array array, int index)
		{
		}

		public System.Collections.IEnumerator GetEnumerator()
		{
			// The list members go through IListSource.GetList, which DataTable implements
			// explicitly and which yields its DefaultView, so enumeration, Count, indexing and
			// lookups see DataRowView items in the view's sort and filter rather than DataRow
			// objects.
			return (this as IListSource).GetList().GetEnumerator();
		}

		public int Count
		{
			get { return (this as IListSource).GetList().Count; }
		}

		#endregion

		#region ICollection

		object System.Collections.ICollection.SyncRoot
		{
			get { return (this as IListSource).GetList().SyncRoot; }
		}

		bool System.Collections.ICollection.IsSynchronized
		{
			get { return (this as IListSource).GetList().IsSynchronized; }
		}

		#endregion

		#region IList

		int System.Collections.IList.Add(object value)
		{
			return -1;
		}

		bool System.Collections.IList.Contains(object value)
		{
			return (this as IListSource).GetList().Contains(value);
		}

		int System.Collections.IList.IndexOf(object value)
		{
			return (this as IListSource).GetList().IndexOf(value);
		}

		void System.Collections.IList.Insert(int index, object value)
		{
		}

		void System.Collections.IList.Remove(object value)
		{
		}

		void System.Collections.IList.RemoveAt(int index)
		{
		}

		object System.Collections.IList.this[int index]
		{
			get { return (this as IListSource).GetList()[index]; }
			set { }
		}

		bool System.Collections.IList.IsReadOnly
		{
			get { return (this as IListSource).GetList().IsReadOnly; }
		}

		bool System.Collections.IList.IsFixedSize
		{
			get { return (this as IListSource).GetList().IsFixedSize; }
		}

		void System.Collections.IList.Clear()
		{
			// Calls DataTable.Clear, which ends in OnTableCleared and so raises the Reset event
			// above.
			this.Clear();
		}

		#endregion

		#endregion
	}

	#region Counters

	public class Counter
	{
		/// <summary>
		/// Maps each counter's unique name to a weak reference, so the registry alone does not keep
		/// a counter from being collected; the dictionary is static and shared by all instances.
		/// </summary>
		static readonly Dictionary<string, WeakReference<Counter>> instances =
			new Dictionary<string, WeakReference<Counter>>();
		readonly string name;
		readonly int[] counts;

		public Counter(string name, int size = 1)
		{
			this.name = name;
			// Ensure name uniqueness:
			{
				var suffix = 1;
				// The suffix is appended to the original name each time, so with "hits" and
				// "hits1" taken, the next name tried is "hits2", not "hits11".
				while (instances.ContainsKey(this.name))
				{
					this.name = name + suffix;
					suffix++;
				}
			}
			// Initialize counter:
			this.counts = new int[size];
			Reset();
			// Store instance:
			instances.Add(Name, new WeakReference<Counter>(this));
		}

		/// <summary>
		/// Lookups by name keep finding this counter until the collector has run this finalizer,
		/// even after the counter is unreachable.
		/// </summary>
		~Counter()
		{
			// Remove instance:
			instances.Remove(Name);
		}

		public string Name
		{
			get { return name; }
		}

		/// <summary>
		/// IndexerName makes the indexer appear to other .NET languages as a property named Counts;
		/// valid indices run from 0 to size - 1 and others throw IndexOutOfRangeException.
		/// </summary>
		[IndexerName("Counts")]
		public int this[int index]
		{
			get { return counts[index]; }
			set { counts[index] = value; }
		}

		public void Reset()
		{
			Array.Clear(counts, 0, counts.Length);
		}

		public static void ListCounters()
		{
			Console.WriteLine("Listing {0} counters:", instances.Count);
			foreach (var v in instances.Keys)
				Console.WriteLine(v);
		}

		public static void ShowCounter(string name)
		{
			Console.WriteLine("Showing detail for counter " + name + ":");
			Counter v;
			WeakReference<Counter> entry;
			// Both steps must succeed: the name must be registered and its weak target not yet
			// collected; otherwise the not-found message is printed.
			if (instances.TryGetValue(name, out entry) && entry.TryGetTarget(out v))
			{
				Console.Write("Counts:");
				foreach (var c in v.counts)
					Console.Write(" " + c);
				Console.WriteLine();
			}
			else
			{
				Console.WriteLine("Could not find counter.");
			}
		}

		public static void ShowAllCounters()
		{
			Console.WriteLine("Showing {0} counters:", instances.Count);
			foreach (var entry in instances.Values)
			{
				Counter v;
				// Entries whose counter has been collected but not yet finalized are skipped, so
				// the header count can exceed the number of lines printed.
				if (!entry.TryGetTarget(out v))
					continue;
				Console.Write(v.Name + ":");
				foreach (var c in v.counts)
					Console.Write(" " + c);
				Console.WriteLine();
			}
		}
	}

	#endregion

	#region Methods

	static public class ComparableExtensions
	{
		/// <summary>
		/// Compares against min first, so if min is greater than max any value below min returns
		/// min. Example: Clamp(5, 0, 3) returns 3 and Clamp(-2, 0, 3) returns 0.
		/// </summary>
		static public T Clamp<T>(this T value, T min, T max) where T : IComparable
		{
			T result;
			if (value.CompareTo(min) < 0)
				result = min;
			else if (value.CompareTo(max) > 0)
				result = max;
			else
				result = value;
			return result;
		}
	}

	public static class WrapMath
	{
		/// <summary>
		/// Clamps a value with wrap around rather than saturation.
		/// </summary>
		/// <param name="value">The value to clamp.</param>
		/// <param name="lower">The inclusive lower bound of values.</param>
		/// <param name="upper">The inclusive upper bound of values.</param>
		/// <returns>Value expressed  in [lower, upper] for any value, not value%range + lower</returns>
		public static int Wrap(int value, int lower, int upper)
		{
			// The range counts both ends: for [1, 3] it is 3.
			var range = upper - lower + 1;

			// handle negative modulo properly
			if (value < lower)
				value += range * ((lower - value) / range + 1);

			// Example with [0, 9]: 12 gives 0 + 12 % 10 = 2; with [1, 3], 5 gives 1 + 4 % 3 = 2.
			return lower + (value - lower) % range;
		}
	}

	public static class ReaderWriterLockSlimExtensions
	{
		#region Nested type: ReadLockToken

		sealed class ReadLockToken : IDisposable
		{
			ReaderWriterLockSlim rwLock;

			/// <summary>
			/// The lock is entered in the constructor, so a token exists only once the read lock is
			/// held; if entering throws, no token is returned and nothing needs disposing.
			/// </summary>
			public ReadLockToken(ReaderWriterLockSlim rwLock)
			{
				this.rwLock = rwLock;

				rwLock.EnterReadLock();
			}

			public void Dispose()
			{
				// Nulling the field makes a second Dispose a no-op instead of releasing the lock
				// twice.
				if (rwLock != null)
				{
					rwLock.ExitReadLock();
					rwLock = null;
				}
			}
		}

		#endregion

		#region Nested type: WriteLockToken

		sealed class WriteLockToken : IDisposable
		{
			ReaderWriterLockSlim rwLock;

			public WriteLockToken(ReaderWriterLockSlim rwLock)
			{
				this.rwLock = rwLock;

				rwLock.EnterWriteLock();
			}

			public void Dispose()
			{
				if (rwLock != null)
				{
					rwLock.ExitWriteLock();
					rwLock = null;
				}
			}
		}
		#endregion

		/// <summary>
		/// Meant for a using block: the lock is held from this call until the returned token is
		/// disposed, which must happen on the same thread because ReaderWriterLockSlim has thread
		/// affinity.
		/// </summary>
		public static IDisposable ReadLock(this ReaderWriterLockSlim rwLock)
		{
			return new ReadLockToken(rwLock);
		}

		public static IDisposable ReadLock(this ReaderWriterLockSlim rwLock, string description)
		{
			return new ReadLockToken(rwLock);
		}

		public static IDisposable WriteLock(this ReaderWriterLockSlim rwLock)
		{
			return new WriteLockToken(rwLock);
		}

		public static IDisposable WriteLock(this ReaderWriterLockSlim rwLock, string description)
		{
			return new WriteLockToken(rwLock);
		}
	}

	public sealed class DistinctReadOnlyCollection<T0> : ICollection<T0>
	{
		readonly T0[] items;

		public DistinctReadOnlyCollection(IEnumerable<T0> items)
		{
			// ToArray takes a snapshot, so later changes to the source sequence do not show here;
			// the source is enumerated once.
			this.items = items.ToArray();
			// Distinct uses the default equality comparer for T0, so duplicates are judged by
			// Equals and GetHashCode; input such as {1, 2, 1} throws.
			if (this.items.Distinct().Count() != this.items.Length)
				throw new ArgumentException("Values must be distinct.");
		}

		public IEnumerator<T0> GetEnumerator()
		{
			return (items).AsEnumerable().GetEnumerator();
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		public bool Contains(T0 item)
		{
			// Casting the array to ICollection<T0> gives a linear search with default equality.
			return ((ICollection<T0>) items).Contains(item);
		}

		public void CopyTo(T0[] array, int arrayIndex)
		{
			((ICollection<T0>) items).CopyTo(array, arrayIndex);
		}

		public int Count
		{
			get { return items.Length; }
		}

		public bool IsReadOnly
		{
			get { return true; }
		}

		/// <summary>
		/// Mutating members are explicit implementations that throw NotSupportedException, matching
		/// IsReadOnly returning true.
		/// </summary>
		void ICollection<T0>.Add(T0 item)
		{
			throw new NotSupportedException();
		}

		void ICollection<T0>.Clear()
		{
			throw new NotSupportedException();
		}

		bool ICollection<T0>.Remove(T0 item)
		{
			throw new NotSupportedException();
		}
	}

	#endregion

	public abstract class ViewModelBase : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Derived classes call this with the property name after changing a value; the delegate is
		/// copied locally before the null check for the same reason as in ObservableDataTable.
		/// </summary>
		protected virtual void OnPropertyChanged(string propertyName)
		{
			var handler = PropertyChanged;
			if (handler != null)
				handler(this, new PropertyChangedEventArgs(propertyName));
		}

		#region Debugging Aides

		/// <summary>
		///     Warns the developer if this object does not have
		///     a public property with the specified name. This
		///     method does not exist in a Release build.
		/// </summary>
		[Conditional("DEBUG")]
		[DebuggerStepThrough]
		public void VerifyPropertyName(string propertyName)
		{
			// Verify that the property name matches a real, 
			// public, instance property on this object.
			if (TypeDescriptor.GetProperties(this)[propertyName] == null)
			{
				string msg = "Invalid property name: " + propertyName;

				if (ThrowOnInvalidPropertyName)
					throw new Exception(msg);
			}
		}

		/// <summary>
		///     Returns whether an exception is thrown when an invalid
		///     property name is passed to the VerifyPropertyName method.
		///     The default value is false, but subclasses used by unit tests
		///     might override this property's getter to return true.
		/// </summary>
		protected virtual bool ThrowOnInvalidPropertyName
		{
			get { return false; }
		}
		#endregion
	}

	#region Options

	public class StageProgress : StubInfoServerLayout
	{
		readonly int stageCount;

		public StageProgress(int stageCount)
		{
			this.stageCount = stageCount;
		}

		public int StageCount
		{
			get { return stageCount; }
		}

		public int CompletedStageCount { get; private set; }

		public int PercentComplete
		{
			get
			{
				// The float cast makes this a fractional division; the result is rounded up, so 1
				// of 3 stages gives ceil(33.33...) = 34, and Clamp keeps it within 0 to 100.
				var exactPercent = (float) CompletedStageCount/stageCount;
				return ((int) Math.Ceiling(exactPercent*100)).Clamp(0, 100);
			}
		}

		public bool IsComplete
		{
			get { return StageCount == CompletedStageCount; }
		}

		public void CompleteStage()
		{
			// With a stage count of zero the tracker is complete from the start, so any call
			// throws; otherwise the count rises by one per call and never passes StageCount.
			if (IsComplete)
				throw new InvalidOperationException("All stages already completed");
			CompletedStageCount++;
			// Listeners are notified after the increment, so handlers read the new
			// CompletedStageCount and PercentComplete.
			OnProgressChanged();
		}

		public event EventHandler ProgressChanged;

		void OnProgressChanged()
		{
			var changed = ProgressChanged;
			if (changed != null)
				changed(this, EventArgs.Empty);
		}

		protected override void ConnectProject(bool disposing)
		{
			// When disposing, all ProgressChanged subscribers are dropped; the finally block makes
			// the base override run whether or not that step is reached.
			try
			{
				if (!disposing)
					return;
				ProgressChanged = null;
			}
			finally
			{
				base.ConnectProject(disposing);
			}
		}
	}

	public class AttributeValue<T0, T1> where T0 : Attribute
	{
		public readonly T0 AttributeInstance;
		public readonly T1 Value;

		public AttributeValue(T0 attributeInstance, T1 value)
		{
			this.AttributeInstance = attributeInstance;
			this.Value = value;
		}
	}

	public class ReflectionCache
	{
		/// <summary>
		/// Each dictionary has its own lock, so property lookups and attribute lookups do not block
		/// each other.
		/// </summary>
		readonly ReaderWriterLockSlim propertiesLock = new ReaderWriterLockSlim();
		readonly Dictionary<Type, PropertyInfo[]> properties = new Dictionary<Type, PropertyInfo[]>();
		readonly ReaderWriterLockSlim attributesLock = new ReaderWriterLockSlim();
		readonly Dictionary<PropertyInfo, Dictionary<Type, Array>> attributes =
			new Dictionary<PropertyInfo, Dictionary<Type, Array>>();

		public IEnumerable<PropertyInfo> GetProperties(Type type)
		{
			PropertyInfo[] result;
			// Only one thread at a time may hold the upgradeable read lock, so the miss check and
			// the store cannot interleave with another thread's; plain readers may still run
			// alongside until the write lock is taken.
			propertiesLock.EnterUpgradeableReadLock();
			try
			{
				if (!properties.TryGetValue(type, out result))
				{
					propertiesLock.EnterWriteLock();
					try
					{
						// Type.GetProperties returns the public instance and static properties;
						// the same cached array is returned to every later caller for this type.
						properties[type] = result = type.GetProperties();
					}
					finally
					{
						propertiesLock.ExitWriteLock();
					}
				}
			}
			finally
			{
				propertiesLock.ExitUpgradeableReadLock();
			}
			return result;
		}

		private static T[] LoadAttributes<T>(PropertyInfo property)
			where T : Attribute
		{
			// Passing false for inherit leaves out attributes declared only on a base class's
			// version of an overridden property.
			return property.GetCustomAttributes(typeof (T), false).Cast<T>().ToArray();
		}

		public IEnumerable<T> GetAttributes<T>(PropertyInfo property)
			where T : Attribute
		{
			Type attributeType = typeof (T);

			attributesLock.EnterUpgradeableReadLock();
			try
			{
				Dictionary<Type, Array> byType;

				// The cache has two levels, property then attribute type; on a miss at the first
				// level a new inner dictionary is created holding just this attribute type.
				if (!attributes.TryGetValue(property, out byType))
				{
					attributesLock.EnterWriteLock();
					try
					{
						var loaded = LoadAttributes<T>(property);
						attributes[property] = new Dictionary<Type, Array>
						{
							{attributeType, loaded}
						};
						// Returning inside the try still runs both finally blocks, releasing the
						// write lock before the upgradeable one.
						return loaded;
					}
					finally
					{
						attributesLock.ExitWriteLock();
					}
				}
				Array cached;

				if (!byType.TryGetValue(attributeType, out cached))
				{
					// The attributes are loaded before the write lock is taken; holding the
					// upgradeable lock already keeps other writers out, so the check and store
					// stay atomic.
					cached = LoadAttributes<T>(property);
					attributesLock.EnterWriteLock();
					try
					{
						byType[attributeType] = cached;
					}
					finally
					{
						attributesLock.ExitWriteLock();
					}
				}

				// The array stored under typeof(T) was built by LoadAttributes<T>, so this cast
				// yields T[].
				return cached as T[];
			}
			finally
			{
				attributesLock.ExitUpgradeableReadLock();
			}
		}
	}

	public static class AttributeExtensions
	{
		static readonly ReflectionCache cache = new ReflectionCache();

		public static AttributeValue<TAttribute, TValue> GetAttributeValue<TAttribute, TValue>(this object instance,
			PropertyInfo property)
			where TAttribute : Attribute
		{
			// Only the first matching attribute is used; when several are applied, the rest are
			// ignored.
			var attribute = cache.GetAttributes<TAttribute>(property).FirstOrDefault();

			if (attribute == null)
				return null;

			var value = property.GetValue(instance, null);
			// A property value of another type, or null, gives default(TValue): for TValue int and
			// a string value "5", Value is 0.
			return new AttributeValue<TAttribute, TValue>(attribute, value is TValue ? (TValue) value : default(TValue));
		}

		static bool HasAttribute<TAttribute, TValue>(AttributeValue<TAttribute, TValue> item)
			where TAttribute : Attribute
		{
			return item.AttributeInstance != null;
		}

		static bool IsSet<TAttribute, TValue>(AttributeValue<TAttribute, TValue> item)
			where TAttribute : Attribute
		{
			return item != null && item.AttributeInstance != null;
		}
	}

	#endregion

	#region Stopwatches

	public abstract class StopwatchBase
	{
		/// <summary>
		/// Same registry scheme as Counter: names are made unique with a numeric suffix, held
		/// weakly and removed by the finalizer.
		/// </summary>
		static readonly Dictionary<string, WeakReference<StopwatchBase>> instances =
			new Dictionary<string, WeakReference<StopwatchBase>>();

		readonly string name;

		public string Name
		{
			get { return name; }
		}

		protected StopwatchBase(string name)
		{
			this.name = name;
			// Ensure name uniqueness:
			{
				var suffix = 1;
				while (instances.ContainsKey(this.name))
				{
					this.name = name + suffix;
					suffix++;
				}
			}
			// Store instance:
			instances.Add(Name, new WeakReference<StopwatchBase>(this));
		}

		~StopwatchBase()
		{
			// Remove instance:
			instances.Remove(Name);
		}

		public static void ListStopwatches()
		{
			Console.WriteLine("Listing {0} stopwatches:", instances.Count);
			foreach (var v in instances.Keys)
				Console.WriteLine(v);
		}

		public static void ShowStopwatch(string name)
		{
			Console.WriteLine("Showing detail for stopwatch " + name + ":");
			StopwatchBase v;
			WeakReference<StopwatchBase> entry;
			if (instances.TryGetValue(name, out entry) && entry.TryGetTarget(out v))
			{
				// Print is virtual, so a MinMaxStopwatch prints its header, the sampled statistics
				// and then its minimum and maximum.
				v.Print("  ");
			}
			else
			{
				Console.WriteLine("Could not find stopwatch.");
			}
		}

		public abstract void Reset();

		public abstract void Start();

		public abstract long Stop();

		public abstract void AddInterval(long ticks);

		/// <summary>
		/// A null indent is written as an empty string by Console.WriteLine formatting.
		/// </summary>
		public virtual void Print(string indent = null)
		{
			Console.WriteLine("{0}Stopwatch \"{1}\":",
				indent,
				Name);
		}
	}

	public class SampledStopwatch : StopwatchBase
	{
		/// <summary>
		/// Fixed-size reservoir of interval samples; intervalCount counts every interval ever added
		/// and can exceed the reservoir size.
		/// </summary>
		readonly long[] samples;
		int intervalCount;
		readonly Random random;
		long startTimestamp;

		public SampledStopwatch(string name, int sampleSize = 10000) : base(name)
		{
			samples = new long[sampleSize];
			random = new Random();
		}

		public override void Reset()
		{
			// Only the count is reset; old values stay in the array but are overwritten before
			// they are read, since Mean reads only the first min(intervalCount, size) slots.
			intervalCount = 0;
		}

		public override void Start()
		{
			startTimestamp = Stopwatch.GetTimestamp();
		}

		public override long Stop()
		{
			var ticks = Stopwatch.GetTimestamp() - startTimestamp;
			AddInterval(ticks);
			return ticks;
		}

		public override void AddInterval(long ticks)
		{
			var count = samples.Length;

			if (intervalCount < count)
			{
				samples[intervalCount] = ticks;
			}
			else
			{
				// Reservoir sampling: once full, the new interval replaces a random slot with
				// probability size / (intervalCount + 1). Example with size 10000: the 20000th
				// interval draws r from 0 to 19999 and is kept only when r < 10000, half the time.
				var r = random.Next(0, intervalCount + 1);

				if (r < count)
				{
					samples[r] = ticks;
				}
			}

			intervalCount++;
		}

		public float Mean
		{
			get
			{
				if (intervalCount > 0)
				{
					// Only filled slots are averaged; long division truncates, so samples of 3 and
					// 4 ticks give a total of 7 and a mean of 3 before conversion.
					var sampleCount = Math.Min(intervalCount, samples.Length);
					long total = 0;
					for (var i = 0; i < sampleCount; i++)
						total += samples[i];

					return AspectHelperServerLayout.EnablePane(total/sampleCount);
				}
				return 0;
			}
		}

		public float MeanAbsDeviation
		{
			get
			{
				if (intervalCount > 0)
				{
					var mIntervalCount = Math.Min(intervalCount, samples.Length);
					long mTotal = 0;
					int i;
					for (i = 0; i < mIntervalCount; i++)
						mTotal += samples[i];

					// The mean m is truncated the same way as in Mean before the absolute
					// deviations are summed and averaged.
					var m = mTotal/mIntervalCount;
					long vTotal = 0;
					for (var t = 0; t < mIntervalCount; t++)
						vTotal += Math.Abs(samples[t] - m);

					return AspectHelperServerLayout.EnablePane(vTotal/mIntervalCount);
				}
				return 0;
			}
		}

		public int IntervalCount
		{
			get { return intervalCount; }
		}

		public override void Print(string indent = null)
		{
			base.Print(indent);
			Console.WriteLine("{0}  IntervalCount: {1} Mean: {2} MeanAbsDeviation: {3}",
				indent,
				IntervalCount,
				Mean,
				MeanAbsDeviation);
		}
	}

	public class MinMaxStopwatch : SampledStopwatch
	{
		/// <summary>
		/// min and max start at the opposite extremes so the first interval sets both. Before any
		/// interval they still hold these sentinels, and Reset restores them.
		/// </summary>
		long min = long.MaxValue;
		long max = long.MinValue;

		public MinMaxStopwatch(string name, int sampleSize = 10000)
			: base(name, sampleSize)
		{
		}

		public override void Reset()
		{
			base.Reset();
			min = long.MaxValue;
			max = long.MinValue;
		}

		public float Max
		{
			// Converts ticks to milliseconds with Stopwatch.Frequency, the number of ticks per
			// second; at 10,000,000 ticks per second, 25,000 ticks is 2.5 ms.
			get { return (float) (max * 1000.0 / Stopwatch.Frequency); }
		}

		public float Min
		{
			get { return (float) (min * 1000.0 / Stopwatch.Frequency); }
		}

		public override void AddInterval(long ticks)
		{
			// The base call stores the interval in the reservoir; min and max track every
			// interval, including ones the reservoir drops.
			base.AddInterval(ticks);

			if (ticks < min)
				min = ticks;

			if (ticks > max)
				max = ticks;
		}

		public override void Print(string indent = null)
		{
			base.Print(indent);
			Console.WriteLine("{0}  Min: {1} Max: {2}", indent, Min, Max);
		}
	}

	public static class TickCount
	{
		/// <summary>
		/// Binds to the Windows GetTickCount64 function, which returns milliseconds since system
		/// start, so this works only where kernel32 is present.
		/// </summary>
		[DllImport("kernel32", EntryPoint = "GetTickCount64")]
		static extern ulong GetTickCount64();

		public static ulong TickCount64
		{
			get { return GetTickCount64(); }
		}
	}

	public class MeanStopwatch : StopwatchBase
	{
		int intervalCount;
		long mean;
		long startTimestamp;

		public MeanStopwatch(string name) : base(name)
		{
		}

		public override void Reset()
		{
			intervalCount = 0;
			mean = 0;
		}

		public override void Start()
		{
			startTimestamp = Stopwatch.GetTimestamp();
		}

		public override long Stop()
		{
			var ticks = Stopwatch.GetTimestamp() - startTimestamp;
			AddInterval(ticks);
			return ticks;
		}

		public override void AddInterval(long ticks)
		{
			// Running mean in integer arithmetic, truncated at each step: a mean of 10 over 2
			// intervals plus 13 ticks gives (20 + 13) / 3 = 11.
			mean = (mean*intervalCount + ticks)/(intervalCount + 1);
			intervalCount++;
		}

		public float Mean
		{
			get { return intervalCount > 0 ? AspectHelperServerLayout.EnablePane(mean) : 0; }
		}

		public int IntervalCount
		{
			get { return intervalCount; }
		}

		public override void Print(string indent = null)
		{
			base.Print(indent);
			Console.WriteLine("{0}  IntervalCount: {1} Mean: {2}",
				indent,
				IntervalCount,
				Mean);
		}
	}

	#endregion
}
