/*
 * Owns one AutoMix parameter set for each AutoMix group and links that set's console functions to
 * its DSP group object. The constructor creates a PackageEventArgs for every group number. Each
 * one allocates a DSP AutoMix group and registers seven functions with this block through
 * StoreFunction, passing itself so the functions can call back. IncreaseProject, ListMemory and
 * ExitPackage copy real-valued parameters to the DSP, and InsertControl copies legacy mode.
 * StubType and VectorQueue reach ConnectPath and ExtractControl, which only raise
 * UsageUpdatedCallback so that listeners re-read the flag properties.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioServer.AudioUtilsLib;
using PRIRORA.AudioServer.Common;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using PRIRORA.Severity;

namespace AudioServer
{
	class MethodQueue : ProcessingBlock
	{
		private const AutoSection DefaultGroup = AutoSection.AutoMix;
		/// <summary>
		/// Keyed by AutoMix group number. It is filled once in the constructor and afterwards only
		/// read, through ViewTemplate.
		/// </summary>
		private readonly Dictionary<int, PackageEventArgs> m_data = new Dictionary<int, PackageEventArgs>();
		private static readonly SeverityTraceSource m_trace = new SeverityTraceSource("AutoMixGroups");

		#region Constructors & Destructors

		public MethodQueue() : base(AssignerRegularity.PerConsole, 0, DefaultGroup, 
			LedColourType.Orange, true, false)
		{
			// Dictionary.Add throws if AllRegulars yields the same group number twice, so each
			// number must be unique.
			foreach (int group in AssignerRegularityHelper.AllRegulars(AssignerRegularity.PerAutoMixGroup))
				m_data.Add(group, new PackageEventArgs(AssignerRegularity.PerAutoMixGroup, group, this));
		} 
		#endregion //Constructors & Destructors

		#region Automix Group Stuff
		public PackageEventArgs ViewTemplate(int group)
		{
			// An unknown group number is logged and yields null, so callers must check the result
			// before using it.
			if (!m_data.TryGetValue(group, out var data))
			{
				m_trace.TraceEvent(TraceEventType.Error, 0, $"Failed to find data for AutoMix group {group}");
				return null;
			}
			return data;
		}

		#endregion //Automix Group Stuff

		#region Internal Classes

		internal class PackageEventArgs
		{
			#region Constructors & Destructors
			public PackageEventArgs(AssignerRegularity regularity, int regular, MethodQueue method)
			{
				m_automixGroupNo = regular;
				// One DSP group object is taken for each parameter set; every value pushed below
				// is written to it.
				m_autoMixGroup = DspEngine.AddCommand.AutoMixGroups.Allocate();
				if (m_autoMixGroup == null)
				{
					m_trace.TraceEvent(TraceEventType.Error, 0, "Failed to get DSP for AutoMix group {0}", (object)m_automixGroupNo);
					PriroraAssert.Assert(false);
				}
                // Every function gets the same regularity and group number, index 0, and this
                // object as owner, so the switch functions can call back into this group.
                method.StoreFunction(m_automixGroupSlaveDepth = new BitmapToken("AutoMixGroupSlaveDepth", regularity, regular, 0, this, DefaultGroup));
                method.StoreFunction(m_automixGroupAttackIMs = new BitmapAttribute("AutoMixGroupAttack", regularity, regular, 0, this, DefaultGroup));
                method.StoreFunction(m_automixGroupReleaseIMs = new EditorTable("AutoMixGroupRelease", regularity, regular, 0, this, DefaultGroup));
                method.StoreFunction(m_automixGroupFollowMute = new NodeOptions("AutoMixGroupFollowMute", regularity, regular, 0, this, DefaultGroup));
                method.StoreFunction(m_automixGroupFollowMainFader = new VectorQueue("AutoMixGroupFollowMainFader", regularity, regular, 0, this, DefaultGroup));
                method.StoreFunction(m_automixGroupFollowSecondaryFader = new StubType("AutoMixGroupFollowSecondaryFader", regularity, regular, 0, this, DefaultGroup));
                method.StoreFunction(m_automixGroupLegacyMode = new MemoryScope("AutoMixGroupLegacyMode", regularity, regular, 0, this, DefaultGroup));
            }

            #endregion //Constructors & Destructors

            #region Exposing Members Of Wrapped Group Function Objects

            public BitmapToken SlaveDepthFunction => m_automixGroupSlaveDepth;

            /// <summary>
            /// These three flags read the live values of the follow-mute, follow-main-fader and
            /// follow-secondary-fader functions on each access; nothing is cached.
            /// </summary>
            public bool UpdateStub => m_automixGroupFollowMute.CurrentBoolValue.BoolValue;

            public bool InsertEmulator => m_automixGroupFollowMainFader.CurrentBoolValue.BoolValue;

            public bool CopyCondition => m_automixGroupFollowSecondaryFader.CurrentBoolValue.BoolValue;

            #endregion //Exposing Members Of Wrapped Group Function Objects

            #region Send Params To DSP

            public void IncreaseProject()
            {
                // The per-group lock serialises the four DSP writers on this group, so each write
                // stays paired with its trace line.
                lock (m_locker)
                {
                    // The current value is cast to float for the DSP property. The trace reads the
                    // property back, so it shows the value as stored.
                    m_autoMixGroup.SlaveDepthDb = (float) SlaveDepthFunction.CurrentRealValue.RealValue;
                    m_trace.TraceEvent(TraceEventType.Verbose, 0,
                        $"AutoMix group {(object) m_automixGroupNo}, new DSP value SlaveDepthDb={(object) m_autoMixGroup.SlaveDepthDb}");
                }
            }

			public void ListMemory()
			{
				lock (m_locker)
				{
					m_autoMixGroup.AttackMs = (float)m_automixGroupAttackIMs.CurrentRealValue.RealValue;
					m_trace.TraceEvent(TraceEventType.Verbose, 0, $"AutoMix group {(object)m_automixGroupNo}, new DSP value AttackMs={(object)m_autoMixGroup.AttackMs}");
				}
			}

			public void ExitPackage()
			{
				lock (m_locker)
				{
					m_autoMixGroup.ReleaseMs = (float)m_automixGroupReleaseIMs.CurrentRealValue.RealValue;
					m_trace.TraceEvent(TraceEventType.Verbose, 0, $"AutoMix group {(object)m_automixGroupNo}, new DSP value ReleaseMs={(object)m_autoMixGroup.ReleaseMs}");
				}
			}

			public void InsertControl()
			{
				lock (m_locker)
				{
					bool currentBoolValue = m_automixGroupLegacyMode.CurrentBoolValue.BoolValue;
					// Legacy true selects Signal summing and false selects Envelope.
					m_autoMixGroup.SumMethod = (currentBoolValue ? AutoMixGroupProcess.GroupSumMethod.Signal : AutoMixGroupProcess.GroupSumMethod.Envelope);

					m_trace.TraceEvent(TraceEventType.Verbose, 0,
						$"AutoMix group {m_automixGroupNo}, legacy mode={currentBoolValue}, new DSP value SumMethod={m_autoMixGroup.SumMethod}");
				}
			}

			#endregion //Send Params To DSP

            #region Controls

            /// <summary>
            /// FormatStream, ConnectPath and ExtractControl each only raise UsageUpdatedCallback.
            /// StubType calls ConnectPath and VectorQueue calls ExtractControl from their
            /// UpdateHardware.
            /// </summary>
            public void FormatStream()
            {
                UsageUpdatedCallback?.Invoke();
            }
            public void ConnectPath()
            {
                UsageUpdatedCallback?.Invoke();
            }
            public void ExtractControl()
            {
                UsageUpdatedCallback?.Invoke();
            }

            #endregion

            #region Events

            /// <summary>
            /// Raised with no arguments, so subscribers must read the flag properties to learn the
            /// new state. When there are no subscribers, the null-conditional invoke does nothing.
            /// </summary>
            public event Action UsageUpdatedCallback;

            #endregion // Events

            #region Member Variables
            private readonly AutoMixGroupProcess m_autoMixGroup;
			private readonly BitmapToken m_automixGroupSlaveDepth;
			private readonly BitmapAttribute m_automixGroupAttackIMs;
			private readonly EditorTable m_automixGroupReleaseIMs;
			private readonly NodeOptions m_automixGroupFollowMute;
			private readonly VectorQueue m_automixGroupFollowMainFader;
			private readonly StubType m_automixGroupFollowSecondaryFader;
			private readonly MemoryScope m_automixGroupLegacyMode;
            private readonly int m_automixGroupNo;
			/// <summary>
			/// Each instance has its own lock, so different AutoMix groups never block each other.
			/// </summary>
			private readonly object m_locker = new object();
            #endregion //Member Variables
        }

		#endregion //Internal Classes
	}
}
