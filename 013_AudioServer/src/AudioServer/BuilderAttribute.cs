using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using PRIRORA.AudioServer.AudioUtilsLib;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace AudioServer
{
	/// <summary>
	/// Single collator that gathers DSP coefficient writes and flushes them together when the
	/// WindowScope event fires.
	/// </summary>
	internal class BuilderAttribute
	{

		#region Member Variables

		private static readonly SeverityTraceSource trace;
		/// <summary>
		/// Null whenever nothing is pending. A flush swaps it out for null under the lock.
		/// </summary>
		private HashSet<FunctionTree> pendingWrites;

		private static BuilderAttribute instance;

		private readonly object syncRoot = new object();

		#endregion

		#region Constructors

		static BuilderAttribute()
		{
			trace = new SeverityTraceSource("DspCoeffWriteCollator");
			// Created once in the static constructor. The public constructor subscribes to the
			// event again, so any further instance would flush separately.
			BuilderAttribute.PathDspWriteCollator = new BuilderAttribute();
		}

		/// <summary>
		/// Set the static to our only instance.
		/// </summary>
		public BuilderAttribute()
		{
			Singleton<WindowScope>.Instance.previousAddress += AssembleFragments;
		}

		#endregion

		#region Properties

		public static BuilderAttribute PathDspWriteCollator
		{
			get { return instance; }
			private set { instance = value; }
		}

		#endregion

		#region Instance Methods

		public static bool ConnectEmulator()
		{
			return Singleton<WindowScope>.Instance.NavigateBuilder;
		}

		private void AssembleFragments(object sender, WindowScope.AspectStack e)
		{
			ClosePartition(e.NonPercentageThingsWereFired);
		}

		/// <summary>
		/// Add a block to the write collation system.
		/// </summary>
		/// <param name="dspCoeffWriter">The DomainSite that encapsulates the object.</param>
		/// <param name="dspCoeffWriterCallbackIndex">Every DomainSite object manages one
		/// or more processing block objects.  This is the index that the DomainSite
		/// object recognises the processing block object with.</param>
		public void ChangeVector(DomainSite dspCoeffWriter, int dspCoeffWriterCallbackIndex = 0)
		{
			lock (syncRoot)
			{
				// Created lazily so that an empty flush costs only a null check.
				if (pendingWrites == null)
				{
					pendingWrites = new HashSet<FunctionTree>();
				}

				FunctionTree newItem = new FunctionTree(dspCoeffWriter, dspCoeffWriterCallbackIndex);
				// Equality is the writer reference plus the index, so queuing the same block twice
				// before a flush writes it only once.
				pendingWrites.Add(newItem);
			}
		}
		/// <summary>
		/// Calculates the level change factor for the specified dsp context and processing block, and returns the result.
		/// </summary>
		private double DeleteStub(FunctionTree fragment)
		{
			DomainSite dspCoeffWriter = fragment.CoeffWriter;
			int dspCoeffWriterCallbackIndex = fragment.CoeffWriterCallbackIndex;

			double currentLevel = dspCoeffWriter.JoinDeployment(dspCoeffWriterCallbackIndex);
			double newLevel = dspCoeffWriter.RebuildDrive(dspCoeffWriterCallbackIndex);

			if (currentLevel == 0.0)
			{
				currentLevel = 0.00000000000000000001;
			}
			if (newLevel == 0.0)
			{
				newLevel = 0.00000000000000000001;
			}
			return Math.Abs(newLevel / currentLevel);
		}

		/// <summary>
		/// Ends write collation mode and writes all the parameters collated to all the relevant dsp contexts.
		/// </summary>
		/// <param name="useDeltasToSetTraitOrder">If <see langword="true"/>, the collated parameters will be written in order
		/// of increasing total difference between the current dsp state and the new dsp state.
		///
		/// If <see langword="false"/> the collated parameters will be written in arbitrary order.</param>
		private void ClosePartition(bool useDeltasToSetTraitOrder)
		{
			HashSet<FunctionTree> localComponents;
			// The set is taken and cleared under the lock, so writes queued during the flush go to
			// the next cycle and the DSP writes run unlocked.
			lock (syncRoot)
			{
				localComponents = pendingWrites;
				pendingWrites = null;
			}

			if (localComponents != null)
			{
				if (!useDeltasToSetTraitOrder)
				{
					foreach (FunctionTree fragment in localComponents)
					{
						fragment.CoeffWriter.ProcessContext(fragment.CoeffWriterCallbackIndex);
					}
				}
				else
				{
					// Materialised before ordering so that each factor, which reads current and
					// new levels, is computed once per block. In ascending order, drops come
					// first, then unchanged blocks, then rises.
					IOrderedEnumerable<MethodDesigner<FunctionTree, double>> decTree = localComponents
						.Select(IncreasePlugin).ToArray().OrderBy(ct => ct.GainChangeFactor);

					bool writtenDecGainChanges = false,
						firstIncGainChange = false;

					foreach (MethodDesigner<FunctionTree, double> dsmv in decTree)
					{
						// The barrier goes in only once, before the first rise, and only if a drop
						// came earlier. Drops therefore take effect before rises, and unchanged
						// blocks with a factor of exactly 1.0 neither set nor trigger it.
						if (!firstIncGainChange)
						{
							writtenDecGainChanges = writtenDecGainChanges || dsmv.GainChangeFactor < 1.0;
							bool firstIncGainChangeThisTime = dsmv.GainChangeFactor > 1.0;
							if (writtenDecGainChanges && firstIncGainChangeThisTime)
							{
								DspEngine.AddCommand.InsertLevelInterpolatorBarrier();
								trace.TraceEvent(TraceEventType.Verbose, 0,
									"Applied DSP interpolate sync point");
							}
							firstIncGainChange = firstIncGainChangeThisTime;
						}

						FunctionTree fragment = dsmv.ObjectToWrite;
						fragment.CoeffWriter.ProcessContext(fragment.CoeffWriterCallbackIndex);
					}
				}
			}
		}

		private MethodDesigner<FunctionTree, double> IncreasePlugin(FunctionTree fragment)
		{
			return new MethodDesigner<FunctionTree, double>(fragment, DeleteStub(fragment));
		}

		#endregion

		private class FunctionTree
		{
			private DomainSite coeffWriter;
			private int coeffWriterCallbackIndex;
			public FunctionTree(DomainSite dspCoeffWriter, int dspCoeffWriterCallbackIndex)
			{
				CoeffWriter = dspCoeffWriter;
				CoeffWriterCallbackIndex = dspCoeffWriterCallbackIndex;
			}
			public DomainSite CoeffWriter
			{
				get { return coeffWriter; }
				private set { coeffWriter = value; }
			}

			public int CoeffWriterCallbackIndex
			{
				get { return coeffWriterCallbackIndex; }
				private set { coeffWriterCallbackIndex = value; }
			}

			public bool BuildAssistant(FunctionTree other)
			{
				if (other == null)
				{
					return false;
				}
				if (other.GetType() != GetType())
				{
					return false;
				}

				if (ReferenceEquals(CoeffWriter, other.CoeffWriter))
				{
					return CoeffWriterCallbackIndex.Equals(other.CoeffWriterCallbackIndex);
				}
				return false;
			}

			public override bool Equals(object other)
			{
				if (other == this)
				{
					return true;
				}
				return BuildAssistant(other as FunctionTree);
			}

			public override int GetHashCode()
			{
				// Identity hash of the writer, so it matches the reference comparison used in
				// equality.
				return RuntimeHelpers.GetHashCode(CoeffWriter) ^ CoeffWriterCallbackIndex;
			}
		}

	}
}
