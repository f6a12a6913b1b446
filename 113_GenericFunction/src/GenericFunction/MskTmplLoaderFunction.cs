/*
 * Links bindings in master/slave groupings so that values move down from masters to slaves and up
 * from slaves to masters. QueueSerializerRegistryTree keeps a set of masters and a set of slaves
 * for its owner binding. Each master is stored with its value from the moment it was attached.
 * ProcessNetwork folds an incoming value through ExtractBuilder for each master. QuoteDisk folds
 * an outgoing value through DisposeDirectory, publishes the result to the owner, then updates
 * every slave and recurses into it. SelectMenu walks the value up through the masters' groupings.
 * RemoveResource attaches a master and registers the owner as a slave on that master; TestMethod
 * detaches. All instances share one static lock.
 */
namespace PRIRORA.GenericFunctionLib
{
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Diagnostics;
	using System.Linq;

	using PRIRORA.NetworkTypes;
	using PRIRORA.Severity;

	/// <summary>
	/// Base grouping that holds the owning binding, exposed as AllocateCommand, and declares the
	/// three value hooks that the master/slave grouping implements.
	/// </summary>
	public abstract class IconQueueRegistryTree
	{
		readonly DeploymentTokenRegistryTree owner;

		public abstract ValueEventArgs ProcessNetwork(ValueEventArgs value, bool checkLimits = true);

		public abstract void QuoteDisk(ValueEventArgs value);

		public abstract ValueEventArgs SelectMenu(ValueEventArgs value);

		protected IconQueueRegistryTree(DeploymentTokenRegistryTree binding)
		{
			owner = binding;
		}

		public DeploymentTokenRegistryTree AllocateCommand => owner;
		
		/// <summary>
		/// The default reports handled with a null binding array.
		/// </summary>
		public virtual DeploymentTokenRegistryTree[] DisposeTemplate(out bool handled)
		{
			handled = true;
			return null;
		}
	}

	/// <summary>
	/// Implements the grouping. The masters and slaves sets are both null while empty, so every
	/// reader checks for null under the shared lock.
	/// </summary>
	public abstract class QueueSerializerRegistryTree : IconQueueRegistryTree
	{
		/// <summary>
		/// Pairs a master binding with the value it had when attached. That is its
		/// CurrentDisplayValue when the caller adopts the master's value, otherwise its
		/// GenerateSolution. The fold hooks receive it as masterStartValue.
		/// </summary>
		private class ServerManagerRegistryTree
		{
			private readonly ValueEventArgs startValue;

			private readonly DeploymentTokenRegistryTree master;

			public ServerManagerRegistryTree(ValueEventArgs startValue, DeploymentTokenRegistryTree master)
			{
				this.startValue = startValue;
				this.master = master;
			}

			public ValueEventArgs DetachBookmark => startValue;

			public DeploymentTokenRegistryTree JoinAspect => master;
		}

		/// <summary>
		/// Direction passed to CopyBookmark: TransformToMaster when attaching with
		/// adoptMasterValue, TransformFromMaster for each master being detached.
		/// </summary>
		public enum DeviceTreeRegistryTree
		{
			TransformToMaster,

			TransformFromMaster
		}

		/// <summary>
		/// The set is created lazily by RemoveResource and reset to null by TestMethod once the
		/// last master is removed.
		/// </summary>
		HashSet<ServerManagerRegistryTree> masters;

		HashSet<DeploymentTokenRegistryTree> slaves;

		/// <summary>
		/// When set, and the grouping is not suspended, the owner takes a new master's ungrouped
		/// value directly, and a master's QuoteDisk pushes its unfolded value straight into this
		/// slave.
		/// </summary>
		private readonly bool passThrough;

		private readonly bool allowMultipleMasters;

		/// <summary>
		/// While true, the master folds in ProcessNetwork, QuoteDisk and SelectMenu are skipped,
		/// and a master's QuoteDisk leaves this grouping's owner untouched.
		/// </summary>
		private bool suspended;

		protected abstract ValueEventArgs ExtractBuilder(ValueEventArgs masterValue, ValueEventArgs masterStartValue, ValueEventArgs value, bool checkLimits);

		protected abstract ValueEventArgs DisposeDirectory(ValueEventArgs masterValue, ValueEventArgs masterStartValue, ValueEventArgs value);

		protected QueueSerializerRegistryTree(DeploymentTokenRegistryTree binding, bool allowMultipleMasters = true, bool passThrough = false)
			: base(binding)
		{
			this.allowMultipleMasters = allowMultipleMasters;
			this.passThrough = passThrough;
		}

		protected static readonly SeverityTraceSource childUrl = new SeverityTraceSource("MasterSlaveGenericGrouping", true);

		/// <summary>
		/// Shared empty list returned when a set is null; AsReadOnly keeps callers from adding to
		/// it.
		/// </summary>
		private static readonly List<DeploymentTokenRegistryTree> emptyBindings = new List<DeploymentTokenRegistryTree>();

		/// <summary>
		/// Static, so every grouping locks the same monitor. The AddSlave/RemoveSlave calls made on
		/// another instance while this one holds the lock simply re-enter it.
		/// </summary>
		protected static readonly object lineList = new object();

		public bool PublishDockingPane => allowMultipleMasters;

		public bool AllocateNode => suspended;
		
		public ReadOnlyCollection<DeploymentTokenRegistryTree> DetachBuilder()
		{
			List<DeploymentTokenRegistryTree> result;
			lock (lineList)
			{
				// Copying into a list inside the lock gives the caller a snapshot that later
				// attach or detach calls don't affect.
				result = masters == null ? emptyBindings : masters.Select(GetMaster).ToList();
			}

			return result.AsReadOnly();
		}

		public ReadOnlyCollection<DeploymentTokenRegistryTree> SearchConfig()
		{
			List<DeploymentTokenRegistryTree> result;
			lock (lineList)
			{
				result = slaves == null ? emptyBindings : slaves.ToList();
			}

			return result.AsReadOnly();
		}

		/// <summary>
		/// Attaches master. If only one master is allowed and one already exists, the request is
		/// only traced. QuoteDisk and CheckMenuItem still run afterwards outside the lock. The
		/// master's GenericGrouping must be a QueueSerializerRegistryTree for the cast below.
		/// </summary>
		public void RemoveResource(DeploymentTokenRegistryTree master, bool adoptMasterValue = false, bool option = false)
		{
			ValueEventArgs startValue;
			ValueEventArgs transformed;
			lock (lineList)
			{
				if (masters == null)
				{
					masters = new HashSet<ServerManagerRegistryTree>();
				}

				if (!allowMultipleMasters && masters.Any())
				{
					childUrl.TraceEvent(TraceEventType.Error, 0, "Attempt to add grouping master to {0}, but it already has a master and is only allowed one.", AllocateCommand);
				}
				else
				{
					// Adopting: the start value is the master's display value, and the owner's
					// value is replaced only if CopyBookmark returns non-null, which the base
					// implementation never does.
					if (adoptMasterValue)
					{
						startValue = master.CurrentDisplayValue;
						transformed = CopyBookmark(DeviceTreeRegistryTree.TransformToMaster, master.CurrentValue, AllocateCommand.CurrentUngroupedValue);
						if (transformed != null)
						{
							AllocateCommand.SelectDrive(transformed);
						}
					}
					else
					{
						// Not adopting: a pass-through, unsuspended owner copies the master's
						// ungrouped value. Otherwise the owner re-applies its own
						// GenerateSolution.
						startValue = master.GenerateSolution;
						if (passThrough && !suspended)
						{
							// ReSharper disable once PossibleNullReferenceException
							AllocateCommand.SelectDrive(master.CurrentUngroupedValue);
						}
						else
						{
							// ReSharper disable once PossibleNullReferenceException
							AllocateCommand.DeployStore(AllocateCommand.GenerateSolution, true);
						}
					}

					// ServerManagerRegistryTree does not override equality, so attaching the same
					// master twice produces two separate entries.
					masters.Add(new ServerManagerRegistryTree(startValue, master));
					// ReSharper disable once PossibleNullReferenceException
					((QueueSerializerRegistryTree)master.GenericGrouping).AddSlave(AllocateCommand);
				}
			}

			QuoteDisk(AllocateCommand.CurrentUngroupedValue);
			CheckMenuItem(master, option);
		}

		/// <summary>
		/// Detaches the given master, or every master when master is null. Afterwards it
		/// republishes the owner's value and calls HideMethod once for each removed entry.
		/// </summary>
		public void TestMethod(DeploymentTokenRegistryTree master = null, bool option = false)
		{
			var removed = new List<ServerManagerRegistryTree>();
			lock (lineList)
			{
				if (masters != null)
				{
					// Matches are collected first and removed in a second loop, because removing
					// from the HashSet while enumerating it would throw.
					foreach (ServerManagerRegistryTree entry in masters.ToList())
					{
						if (master == null || master == entry.JoinAspect)
						{
							removed.Add(entry);
						}
					}

					foreach (ServerManagerRegistryTree entry in removed)
					{
						DeploymentTokenRegistryTree masterBinding = entry.JoinAspect;
						ValueEventArgs transformed = CopyBookmark(DeviceTreeRegistryTree.TransformFromMaster, masterBinding.CurrentValue, AllocateCommand.CurrentUngroupedValue);
						if (transformed != null)
						{
							AllocateCommand.SelectDrive(transformed);
						}

						// ReSharper disable once PossibleNullReferenceException
						(masterBinding.GenericGrouping as QueueSerializerRegistryTree).RemoveSlave(AllocateCommand);
						masters.Remove(entry);
					}

					// Resetting to null keeps the "no masters" state identical to the
					// never-attached state checked elsewhere.
					if (!masters.Any())
					{
						masters = null;
					}
				}
			}

			// Runs even when nothing was removed, so the owner is republished without any master
			// fold.
			QuoteDisk(AllocateCommand.CurrentUngroupedValue);
			foreach (ServerManagerRegistryTree entry in removed)
			{
				HideMethod(entry.JoinAspect, option);
			}
		}

		protected virtual void CheckMenuItem(DeploymentTokenRegistryTree master, bool option = false)
		{
		}

		protected virtual void HideMethod(DeploymentTokenRegistryTree master, bool option = false)
		{
		}

		/// <summary>
		/// Called on the master's grouping by a slave's RemoveResource; the HashSet ignores a slave
		/// that is already present.
		/// </summary>
		void AddSlave(DeploymentTokenRegistryTree slave)
		{
			if (slaves == null)
			{
				slaves = new HashSet<DeploymentTokenRegistryTree>();
			}

			lock (lineList)
			{
				slaves.Add(slave);
			}
		}

		/// <summary>
		/// Drops the set back to null after the last slave goes, matching the masters handling.
		/// </summary>
		void RemoveSlave(DeploymentTokenRegistryTree slave)
		{
			lock (lineList)
			{
				if (slaves != null)
				{
					slaves.Remove(slave);
					if (!slaves.Any())
					{
						slaves = null;
					}
				}
			}
		}

		/// <summary>
		/// Republishes only on an actual change. For example, calling ReduceFile(true) twice
		/// triggers QuoteDisk once.
		/// </summary>
		public void ReduceFile(bool suspend)
		{
			bool wasSuspended = suspended;
			lock (lineList)
			{
				suspended = suspend;
			}

			if (suspended != wasSuspended)
			{
				QuoteDisk(AllocateCommand.CurrentUngroupedValue);
			}
		}

		/// <summary>
		/// Folds value through ExtractBuilder, feeding each master's result into the next. A null
		/// result means rejection and stops the fold. With no masters, or while suspended, value is
		/// returned unchanged.
		/// </summary>
		public sealed override ValueEventArgs ProcessNetwork(ValueEventArgs value, bool checkLimits = true)
		{
			ValueEventArgs result = value;
			lock (lineList)
			{
				if (!suspended && masters != null)
				{
					foreach (ServerManagerRegistryTree entry in masters)
					{
						// ReSharper disable once PossibleNullReferenceException
						result = ExtractBuilder(entry.JoinAspect.CurrentDisplayValue, entry.DetachBookmark, result, checkLimits);
						if (result == null)
						{
							break;
						}
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Downward propagation. The folded value goes to the owner via DetachSelection.
		/// Pass-through slaves then receive the unfolded value. Slaves with BuildMethod set that
		/// are not pass-through re-run their own ProcessNetwork on their display value, with
		/// checkLimits false, and take the result if it is non-null.
		/// </summary>
		public sealed override void QuoteDisk(ValueEventArgs value)
		{
			ValueEventArgs result = value;
			lock (lineList)
			{
				if (!suspended && masters != null)
				{
					foreach (ServerManagerRegistryTree entry in masters)
					{
						result = DisposeDirectory(entry.JoinAspect.CurrentDisplayValue, entry.DetachBookmark, result);
					}
				}
			}

			AllocateCommand.DetachSelection(result);
			DeploymentTokenRegistryTree[] slaveArray;
			lock (lineList)
			{
				slaveArray = null;
				if (slaves != null)
				{
					foreach (DeploymentTokenRegistryTree slave in slaves)
					{
						var slaveGrouping = (QueueSerializerRegistryTree)slave.GenericGrouping;
						if (slaveGrouping.passThrough && !slaveGrouping.suspended)
						{
							slave.SelectDrive(value);
						}

						if (slave.BuildMethod && !slaveGrouping.passThrough && !slaveGrouping.suspended)
						{
							ValueEventArgs displayValue = slave.CurrentDisplayValue;
							// ReSharper disable once PossibleNullReferenceException
							ValueEventArgs processed = slaveGrouping.ProcessNetwork(displayValue, false);
							if (processed != null)
							{
								slave.SelectDrive(processed);
							}
						}
					}

					// Snapshot taken so the recursive QuoteDisk calls below run outside the lock
					// and cascade down each slave's own slaves.
					slaveArray = slaves.ToArray();
				}
			}

			if (slaveArray != null)
			{
				foreach (DeploymentTokenRegistryTree slave in slaveArray)
				{
					// ReSharper disable once PossibleNullReferenceException
					slave.GenericGrouping.QuoteDisk(slave.CurrentUngroupedValue);
				}
			}
		}

		/// <summary>
		/// Upward propagation. For each master, ProcessSolution adapts the value, the master's
		/// grouping processes it, and that result becomes the input for the next master.
		/// </summary>
		public sealed override ValueEventArgs SelectMenu(ValueEventArgs value)
		{
			ValueEventArgs result = value;
			lock (lineList)
			{
				if (!suspended && masters != null)
				{
					foreach (ServerManagerRegistryTree entry in masters)
					{
						DeploymentTokenRegistryTree master = entry.JoinAspect;
						ValueEventArgs prepared = ProcessSolution(master, result);
						result = master.GenericGrouping.SelectMenu(prepared);
					}
				}
			}

			return result;
		}

		protected virtual ValueEventArgs ProcessSolution(DeploymentTokenRegistryTree master, ValueEventArgs value)
		{
			return value;
		}

		/// <summary>
		/// A null return leaves the owner's value as it is when masters are attached or detached.
		/// </summary>
		protected virtual ValueEventArgs CopyBookmark(DeviceTreeRegistryTree direction, ValueEventArgs masterValue, ValueEventArgs ownValue)
		{
			return null;
		}

		private static DeploymentTokenRegistryTree GetMaster(ServerManagerRegistryTree entry)
		{
			return entry.JoinAspect;
		}
	}

	/// <summary>
	/// Boolean grouping. Incoming values pass through unchanged, while outgoing values are OR-ed
	/// with each master. For example, an own value of false with a master at true publishes true.
	/// </summary>
	public class OutlineHelperRegistryTree : QueueSerializerRegistryTree
	{
		public OutlineHelperRegistryTree(TemplateStackRegistryTree binding)
			: base(binding)
		{
		}

		protected override ValueEventArgs ExtractBuilder(ValueEventArgs masterValue, ValueEventArgs masterStartValue, ValueEventArgs value, bool checkLimits)
		{
			return value;
		}

		protected override ValueEventArgs DisposeDirectory(ValueEventArgs masterValue, ValueEventArgs masterStartValue, ValueEventArgs value)
		{
			// Both values must be BoolValueEventArgs; any other type makes the cast throw.
			bool masterOn = ((BoolValueEventArgs)masterValue).BoolValue;
			bool combined = ((BoolValueEventArgs)value).BoolValue || masterOn;
			return BoolValueEventArgs.GetBoolValueEventArgs(combined);
		}
	}

	/// <summary>
	/// Real-valued grouping that leaves the arithmetic to ListMemory (outgoing) and SplitStub
	/// (incoming). Each receives the value, the master's current value and the master's start
	/// value.
	/// </summary>
	public abstract class MethodLoaderRegistryTree : QueueSerializerRegistryTree, TextFileSiteRegistryTree
	{
		private readonly PathResolverRegistryTree limits;

		protected abstract double ListMemory(double value, double masterValue, double masterStartValue);

		protected abstract double SplitStub(double value, double masterValue, double masterStartValue);

		protected MethodLoaderRegistryTree(ToolboxTableRegistryTree binding, PathResolverRegistryTree limits)
			: base(binding)
		{
			this.limits = limits;
		}

		public PathResolverRegistryTree AttachConfig => limits;
		
		protected override ValueEventArgs ExtractBuilder(ValueEventArgs masterValue, ValueEventArgs masterStartValue, ValueEventArgs value, bool checkLimits)
		{
			ValueEventArgs result;
			double masterReal = ((RealValueEventArgs)masterValue).RealValue;
			// When limits are checked and UnregisterEditor reports the master value, null is
			// returned, which stops ProcessNetwork's fold. The slave refresh in QuoteDisk passes
			// checkLimits false, so it always computes a value.
			if (checkLimits && limits != null && limits.UnregisterEditor(masterReal))
			{
				result = null;
			}
			else
			{
				double computed = SplitStub(((RealValueEventArgs)value).RealValue, masterReal, ((RealValueEventArgs)masterStartValue).RealValue);
				result = new RealValueEventArgs(computed);
			}

			return result;
		}

		protected override ValueEventArgs DisposeDirectory(ValueEventArgs masterValue, ValueEventArgs masterStartValue, ValueEventArgs value)
		{
			double computed = ListMemory(((RealValueEventArgs)value).RealValue, ((RealValueEventArgs)masterValue).RealValue, ((RealValueEventArgs)masterStartValue).RealValue);

			return new RealValueEventArgs(computed);
		}
	}
}
