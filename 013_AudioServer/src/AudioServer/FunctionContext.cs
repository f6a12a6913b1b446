/*
 * Holds fixed per-type audio path settings keyed by AssignerRegularity: which processing blocks a
 * type includes, which blocks can be deactivated, processing and routing element orders, bus
 * routing assistant entries and bus feed points. Instance properties hand these tables out through
 * read-only interfaces, and static helper methods answer yes/no or value questions about one type.
 * Most lookups first pass the type through IncreaseNode, which maps a master type to its slave so
 * that both read one table entry. Results derived from the tables are cached per type under
 * syncRoot. Some tables are built during static initialization from tables declared above them,
 * and some sets are fixed at that moment from Options flags.
 */
using PRIRORA.AudioServer.Common.PathLib;
using PRIRORA.AudioServer.PathLib;
using static PRIRORA.AudioServer.PathLib.Path;
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AudioServer.Common;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Enums;
using PRIRORA.UtilsLib;
using Options;

namespace AudioServer
{
	/// <summary>
	/// All state is static, so every instance reads the same tables and caches. Creating an
	/// instance only triggers the one-time static initialization, and the PathConfig override still
	/// works from static data.
	/// </summary>
	internal class FunctionContext : PathConfig
	{
		/// <summary>
		/// One lock covers includedBlocksCache and all four flag caches. Any code that reads or
		/// fills those dictionaries must hold it, because two unguarded writers could corrupt a
		/// Dictionary. Filling one cache briefly blocks lookups in all the others.
		/// </summary>
		static readonly object syncRoot = new object();

		/// <summary>
		/// Master block list per type. GetProcessingBlockTypesIncluded looks keys up after
		/// IncreaseNode, while CloneStub looks the type up as given. Except keeps this order when
		/// blocks are removed. The field must stay above deactivatableBlocksByRegularity, whose
		/// initializer calls CloneStub, because static initializers run in textual order and this
		/// dictionary would still be null if it came later.
		/// </summary>
		static readonly Dictionary<AssignerRegularity, List<ProcessingBlockType>> processingBlocksByRegularity = new Dictionary<AssignerRegularity, List<ProcessingBlockType>>
		{
			{
				AssignerRegularity.PerDspChan,
				new List<ProcessingBlockType>
				{
					ProcessingBlockType.RoutedOfflineStatusBlock,
					ProcessingBlockType.EQBlock,
					ProcessingBlockType.DelayBlock,
					ProcessingBlockType.MonitorBlock,
					ProcessingBlockType.InputIoSourceControl,
					ProcessingBlockType.RouteNames,
					ProcessingBlockType.FaderBlock,
					ProcessingBlockType.PanBlock,
					ProcessingBlockType.PreToneIdTbBlock,
					ProcessingBlockType.ToneIdTbInjectBlock,
					ProcessingBlockType.MeterBlock,
					ProcessingBlockType.BusRoutingBlock,
					ProcessingBlockType.NameBlock,
					ProcessingBlockType.AltOutputBlock,
					ProcessingBlockType.FormattingReporterBlock,
					ProcessingBlockType.FormatBlock,
					ProcessingBlockType.InsertBlockA,
					ProcessingBlockType.ProcessingOrderBlock,
					ProcessingBlockType.FaderDimBlock,
					ProcessingBlockType.OutputBlock,
					ProcessingBlockType.MiscSettingsBlock,
					ProcessingBlockType.MatrixSummerBlock,
					ProcessingBlockType.BusSettingsBlock,
					ProcessingBlockType.FaderGroupingBlock,
					ProcessingBlockType.InputReorderBlock,
					ProcessingBlockType.FaderBlock2,
					ProcessingBlockType.ColourBlock
				}
			},
			{
				AssignerRegularity.PerDspStem,
				new List<ProcessingBlockType>
				{
					ProcessingBlockType.RoutedOfflineStatusBlock,
					ProcessingBlockType.EQBlock,
					ProcessingBlockType.DelayBlock,
					ProcessingBlockType.MonitorBlock,
					ProcessingBlockType.InputIoSourceControl,
					ProcessingBlockType.RouteNames,
					ProcessingBlockType.FaderBlock,
					ProcessingBlockType.PanBlock,
					ProcessingBlockType.InsertBlockB,
					ProcessingBlockType.Dynamics2Block,
					ProcessingBlockType.GateBlock,
					ProcessingBlockType.MeterBlock,
					ProcessingBlockType.BusRoutingBlock,
					ProcessingBlockType.NameBlock,
					ProcessingBlockType.FormattingReporterBlock,
					ProcessingBlockType.FormatBlock,
					ProcessingBlockType.InsertBlockA,
					ProcessingBlockType.ProcessingOrderBlock,
					ProcessingBlockType.FaderDimBlock,
					ProcessingBlockType.OutputBlock,
					ProcessingBlockType.MiscSettingsBlock,
					ProcessingBlockType.DirectOutSignalFlowBlock,
					ProcessingBlockType.MatrixSummerBlock,
					ProcessingBlockType.BusSettingsBlock,
					ProcessingBlockType.FaderGroupingBlock,
					ProcessingBlockType.InputReorderBlock,
					ProcessingBlockType.FaderBlock2
				}
			},
			{
				AssignerRegularity.PerDspAux,
				new List<ProcessingBlockType>
				{
					ProcessingBlockType.RoutedOfflineStatusBlock,
					ProcessingBlockType.EQBlock,
					ProcessingBlockType.DelayBlock,
					ProcessingBlockType.MonitorBlock,
					ProcessingBlockType.InputIoSourceControl,
					ProcessingBlockType.RouteNames,
					ProcessingBlockType.FaderBlock,
					ProcessingBlockType.PanBlock,
					ProcessingBlockType.InsertBlockB,
					ProcessingBlockType.Dynamics2Block,
					ProcessingBlockType.GateBlock,
					ProcessingBlockType.MeterBlock,
					ProcessingBlockType.BusRoutingBlock,
					ProcessingBlockType.NameBlock,
					ProcessingBlockType.FormattingReporterBlock,
					ProcessingBlockType.FormatBlock,
					ProcessingBlockType.InsertBlockA,
					ProcessingBlockType.ProcessingOrderBlock,
					ProcessingBlockType.FaderDimBlock,
					ProcessingBlockType.OutputBlock,
					ProcessingBlockType.MiscSettingsBlock,
					ProcessingBlockType.DirectOutSignalFlowBlock,
					ProcessingBlockType.MatrixSummerBlock,
					ProcessingBlockType.BusSettingsBlock,
					ProcessingBlockType.FaderGroupingBlock,
					ProcessingBlockType.InputReorderBlock,
					ProcessingBlockType.FaderBlock2,
					ProcessingBlockType.ColourBlock
				}
			},
			{
				AssignerRegularity.PerDspMaster,
				new List<ProcessingBlockType>
				{
					ProcessingBlockType.RoutedOfflineStatusBlock,
					ProcessingBlockType.EQBlock,
					ProcessingBlockType.DelayBlock,
					ProcessingBlockType.MonitorBlock,
					ProcessingBlockType.InputIoSourceControl,
					ProcessingBlockType.RouteNames,
					ProcessingBlockType.FaderBlock,
					ProcessingBlockType.InsertBlockB,
					ProcessingBlockType.Dynamics2Block,
					ProcessingBlockType.GateBlock,
					ProcessingBlockType.MeterBlock,
					ProcessingBlockType.NameBlock,
					ProcessingBlockType.FormattingReporterBlock,
					ProcessingBlockType.FormatBlock,
					ProcessingBlockType.InsertBlockA,
					ProcessingBlockType.ProcessingOrderBlock,
					ProcessingBlockType.FaderDimBlock,
					ProcessingBlockType.OutputBlock,
					ProcessingBlockType.MiscSettingsBlock,
					ProcessingBlockType.DirectOutSignalFlowBlock,
					ProcessingBlockType.MatrixSummerBlock,
					ProcessingBlockType.BusSettingsBlock,
					ProcessingBlockType.FaderGroupingBlock,
					ProcessingBlockType.InputReorderBlock,
					ProcessingBlockType.FaderBlock2
				}
			},
			{
				AssignerRegularity.PerProcessingChan,
				new List<ProcessingBlockType>
				{
					ProcessingBlockType.RoutedOfflineStatusBlock,
					ProcessingBlockType.FaderBlock,
					ProcessingBlockType.PanBlock,
					ProcessingBlockType.PreToneIdTbBlock,
					ProcessingBlockType.ToneIdTbInjectBlock,
					ProcessingBlockType.MeterBlock,
					ProcessingBlockType.BusRoutingBlock,
					ProcessingBlockType.NameBlock,
					ProcessingBlockType.AltOutputBlock,
					ProcessingBlockType.FormattingReporterBlock,
					ProcessingBlockType.FormatBlock,
					ProcessingBlockType.InsertBlockA,
					ProcessingBlockType.ProcessingOrderBlock,
					ProcessingBlockType.FaderDimBlock,
					ProcessingBlockType.BusSettingsBlock,
					ProcessingBlockType.OutputBlock,
					ProcessingBlockType.MiscSettingsBlock,
					ProcessingBlockType.FaderGroupingBlock,
					ProcessingBlockType.InputReorderBlock,
					ProcessingBlockType.ColourBlock
				}
			},
			{
				AssignerRegularity.PerDspDryStem,
				new List<ProcessingBlockType>
				{
					ProcessingBlockType.RoutedOfflineStatusBlock,
					ProcessingBlockType.FaderBlock,
					ProcessingBlockType.PanBlock,
					ProcessingBlockType.InsertBlockB,
					ProcessingBlockType.Dynamics2Block,
					ProcessingBlockType.GateBlock,
					ProcessingBlockType.MeterBlock,
					ProcessingBlockType.BusRoutingBlock,
					ProcessingBlockType.NameBlock,
					ProcessingBlockType.FormattingReporterBlock,
					ProcessingBlockType.FormatBlock,
					ProcessingBlockType.InsertBlockA,
					ProcessingBlockType.ProcessingOrderBlock,
					ProcessingBlockType.FaderDimBlock,
					ProcessingBlockType.BusSettingsBlock,
					ProcessingBlockType.OutputBlock,
					ProcessingBlockType.DirectOutSignalFlowBlock,
					ProcessingBlockType.MiscSettingsBlock,
					ProcessingBlockType.FaderGroupingBlock,
					ProcessingBlockType.InputReorderBlock
				}
			},
			{
				AssignerRegularity.PerDspDryAux,
				new List<ProcessingBlockType>
				{
					ProcessingBlockType.RoutedOfflineStatusBlock,
					ProcessingBlockType.FaderBlock,
					ProcessingBlockType.PanBlock,
					ProcessingBlockType.InsertBlockB,
					ProcessingBlockType.Dynamics2Block,
					ProcessingBlockType.GateBlock,
					ProcessingBlockType.MeterBlock,
					ProcessingBlockType.BusRoutingBlock,
					ProcessingBlockType.NameBlock,
					ProcessingBlockType.FormattingReporterBlock,
					ProcessingBlockType.FormatBlock,
					ProcessingBlockType.InsertBlockA,
					ProcessingBlockType.ProcessingOrderBlock,
					ProcessingBlockType.FaderDimBlock,
					ProcessingBlockType.BusSettingsBlock,
					ProcessingBlockType.MiscSettingsBlock,
					ProcessingBlockType.DirectOutSignalFlowBlock,
					ProcessingBlockType.OutputBlock,
					ProcessingBlockType.FaderGroupingBlock,
					ProcessingBlockType.InputReorderBlock,
					ProcessingBlockType.ColourBlock
				}
			},
			{
				AssignerRegularity.PerDspDryMaster,
				new List<ProcessingBlockType>
				{
					ProcessingBlockType.RoutedOfflineStatusBlock,
					ProcessingBlockType.FaderBlock,
					ProcessingBlockType.InsertBlockB,
					ProcessingBlockType.Dynamics2Block,
					ProcessingBlockType.GateBlock,
					ProcessingBlockType.MeterBlock,
					ProcessingBlockType.NameBlock,
					ProcessingBlockType.FormattingReporterBlock,
					ProcessingBlockType.FormatBlock,
					ProcessingBlockType.InsertBlockA,
					ProcessingBlockType.ProcessingOrderBlock,
					ProcessingBlockType.FaderDimBlock,
					ProcessingBlockType.BusSettingsBlock,
					ProcessingBlockType.MiscSettingsBlock,
					ProcessingBlockType.DirectOutSignalFlowBlock,
					ProcessingBlockType.OutputBlock,
					ProcessingBlockType.FaderGroupingBlock,
					ProcessingBlockType.InputReorderBlock
				}
			},
			{
				AssignerRegularity.PerStrip,
				new List<ProcessingBlockType>
				{
					ProcessingBlockType.FaderBlock,
					ProcessingBlockType.MiscSettingsBlock,
					ProcessingBlockType.BusRoutingGroupMasterBlock,
					ProcessingBlockType.FormattingReporterBlock,
					ProcessingBlockType.FormatBlock,
					ProcessingBlockType.FaderGroupingBlock,
					ProcessingBlockType.InputReorderBlock,
					ProcessingBlockType.InsertBlockA,
					ProcessingBlockType.MeterBlock
				}
			},
			{
				AssignerRegularity.PerDspDryChan,
				new List<ProcessingBlockType>
				{
					ProcessingBlockType.RoutedOfflineStatusBlock,
					ProcessingBlockType.EQBlock,
					ProcessingBlockType.DelayBlock,
					ProcessingBlockType.MonitorBlock,
					ProcessingBlockType.InputIoSourceControl,
					ProcessingBlockType.RouteNames,
					ProcessingBlockType.FaderBlock,
					ProcessingBlockType.PanBlock,
					ProcessingBlockType.PreToneIdTbBlock,
					ProcessingBlockType.ToneIdTbInjectBlock,
					ProcessingBlockType.MeterBlock,
					ProcessingBlockType.BusRoutingBlock,
					ProcessingBlockType.NameBlock,
					ProcessingBlockType.FormattingReporterBlock,
					ProcessingBlockType.FormatBlock,
					ProcessingBlockType.InsertBlockA,
					ProcessingBlockType.ProcessingOrderBlock,
					ProcessingBlockType.FaderDimBlock,
					ProcessingBlockType.OutputBlock,
					ProcessingBlockType.MiscSettingsBlock,
					ProcessingBlockType.MatrixSummerBlock,
					ProcessingBlockType.BusSettingsBlock,
					ProcessingBlockType.AltOutputBlock,
					ProcessingBlockType.InputReorderBlock,
					ProcessingBlockType.FaderBlock2
				}
			},
			{
				AssignerRegularity.PerDspTalkbackChan,
				new List<ProcessingBlockType>
				{
					ProcessingBlockType.RoutedOfflineStatusBlock,
					ProcessingBlockType.EQBlock,
					ProcessingBlockType.DelayBlock,
					ProcessingBlockType.MonitorBlock,
					ProcessingBlockType.InputIoSourceControl,
					ProcessingBlockType.RouteNames,
					ProcessingBlockType.FaderBlock,
					ProcessingBlockType.InsertBlockB,
					ProcessingBlockType.BusRoutingGroupMasterBlock,
					ProcessingBlockType.MeterBlock,
					ProcessingBlockType.FormattingReporterBlock,
					ProcessingBlockType.FormatBlock,
					ProcessingBlockType.InsertBlockA,
					ProcessingBlockType.ProcessingOrderBlock,
					ProcessingBlockType.FaderDimBlock,
					ProcessingBlockType.MatrixSummerBlock,
					ProcessingBlockType.BusSettingsBlock,
					ProcessingBlockType.BusRoutingBlock,
					ProcessingBlockType.FaderBlock2
				}
			},
			{
				AssignerRegularity.SidechainArray,
				new List<ProcessingBlockType>
				{
					ProcessingBlockType.RoutedOfflineStatusBlock,
					ProcessingBlockType.EQBlock,
					ProcessingBlockType.DelayBlock,
					ProcessingBlockType.MonitorBlock,
					ProcessingBlockType.FaderBlock,
					ProcessingBlockType.BusRoutingBlock,
					ProcessingBlockType.BusRoutingGroupMasterBlock,
					ProcessingBlockType.MeterBlock,
					ProcessingBlockType.FormattingReporterBlock,
					ProcessingBlockType.FormatBlock,
					ProcessingBlockType.InsertBlockA,
					ProcessingBlockType.ProcessingOrderBlock,
					ProcessingBlockType.FaderDimBlock,
					ProcessingBlockType.OutputBlock,
					ProcessingBlockType.MiscSettingsBlock,
					ProcessingBlockType.MatrixSummerBlock,
					ProcessingBlockType.BusSettingsBlock,
					ProcessingBlockType.InputReorderBlock,
					ProcessingBlockType.FaderBlock2
				}
			},
			{
				AssignerRegularity.VideoClock,
				new List<ProcessingBlockType>
				{ProcessingBlockType.PathEventProcessingBlock, ProcessingBlockType.FormatBlock, ProcessingBlockType.InsertBlockA}
			},
			{
				AssignerRegularity.WordClock,
				new List<ProcessingBlockType>
				{ProcessingBlockType.ColourBlock, ProcessingBlockType.FormattingReporterBlock, ProcessingBlockType.FormatBlock, ProcessingBlockType.InsertBlockA}
			}
		};

		/// <summary>
		/// Memo for GetProcessingBlockTypesIncluded, keyed by the type as passed in rather than the
		/// mapped type, and guarded by syncRoot. Entries are never removed, so a computed result,
		/// including null for a type with no table entry, stays fixed for the life of the process.
		/// </summary>
		static readonly Dictionary<AssignerRegularity, List<ProcessingBlockType>> includedBlocksCache = new Dictionary<AssignerRegularity, List<ProcessingBlockType>>();

		/// <summary>
		/// The shared empty set that ReplaceVector returns when the option is off or the mapped
		/// type has no entry. Every such caller receives this same instance.
		/// </summary>
		static readonly HashSet<ProcessingBlockType> noDeactivatableBlocks = new HashSet<ProcessingBlockType>();

		/// <summary>
		/// Candidate blocks that may be deactivated, which CloneStub intersects with each type's
		/// block list. FilterBlock, Dynamics1Block and BusSummerBlock appear in no list of
		/// processingBlocksByRegularity, so only DelayBlock, EQBlock and MatrixSummerBlock can
		/// survive the intersection. The field must also be declared above
		/// deactivatableBlocksByRegularity.
		/// </summary>
		static readonly HashSet<ProcessingBlockType> deactivatableBlocks = new HashSet<ProcessingBlockType>
		{
			ProcessingBlockType.DelayBlock,
			ProcessingBlockType.EQBlock,
			ProcessingBlockType.FilterBlock,
			ProcessingBlockType.Dynamics1Block,
			ProcessingBlockType.MatrixSummerBlock,
			ProcessingBlockType.BusSummerBlock
		};

		/// <summary>
		/// Filled once at type initialization by CloneStub, keyed by the type as written. For
		/// example, PerDspChan's list contains EQBlock, DelayBlock and MatrixSummerBlock, so its
		/// set holds those three, and the same three result for PerDspStem, PerDspAux, PerDspMaster
		/// and SidechainArray. GpiArray and PerMeterBridgeSlot have no block list and get empty
		/// sets. ReplaceVector reads this table after IncreaseNode.
		/// </summary>
		static readonly Dictionary<AssignerRegularity, HashSet<ProcessingBlockType>> deactivatableBlocksByRegularity = new Dictionary<AssignerRegularity, HashSet<ProcessingBlockType>>
		{
			{ AssignerRegularity.PerDspChan, CloneStub(AssignerRegularity.PerDspChan) },
			{ AssignerRegularity.PerDspStem, CloneStub(AssignerRegularity.PerDspStem) },
			{ AssignerRegularity.PerDspAux, CloneStub(AssignerRegularity.PerDspAux) },
			{ AssignerRegularity.PerDspMaster, CloneStub(AssignerRegularity.PerDspMaster) },
			{ AssignerRegularity.GpiArray, CloneStub(AssignerRegularity.GpiArray) },
			{ AssignerRegularity.PerMeterBridgeSlot, CloneStub(AssignerRegularity.PerMeterBridgeSlot) },
			{ AssignerRegularity.SidechainArray, CloneStub(AssignerRegularity.SidechainArray) }
		};

		/// <summary>
		/// Exposed as ExtractSolution. PerProcessingChan and the three dry stem, aux and master
		/// types hold only Comp, Gate and Dynamics2. SidechainArray leaves out SimpleBusTrim and
		/// Fader, and the remaining types share one nine-element sequence. The arrays are shared
		/// instances, so writing to one element changes it for every reader.
		/// </summary>
		static readonly Dictionary<AssignerRegularity, ProcessingOrderElement[]> managedProcessingOrder = new Dictionary<AssignerRegularity, ProcessingOrderElement[]>
		{
			{
				AssignerRegularity.PerDspChan, new[]
				{
					ProcessingOrderElement.EQ,
					ProcessingOrderElement.Fader2,
					ProcessingOrderElement.SimpleBusTrim,
					ProcessingOrderElement.Fader,
					ProcessingOrderElement.Comp,
					ProcessingOrderElement.Gate,
					ProcessingOrderElement.Dynamics2,
					ProcessingOrderElement.Filter,
					ProcessingOrderElement.Dynamics1
				}
			},
			{
				AssignerRegularity.PerDspStem, new[]
				{
					ProcessingOrderElement.EQ,
					ProcessingOrderElement.Fader2,
					ProcessingOrderElement.SimpleBusTrim,
					ProcessingOrderElement.Fader,
					ProcessingOrderElement.Comp,
					ProcessingOrderElement.Gate,
					ProcessingOrderElement.Dynamics2,
					ProcessingOrderElement.Filter,
					ProcessingOrderElement.Dynamics1
				}
			},
			{
				AssignerRegularity.PerDspAux, new[]
				{
					ProcessingOrderElement.EQ,
					ProcessingOrderElement.Fader2,
					ProcessingOrderElement.SimpleBusTrim,
					ProcessingOrderElement.Fader,
					ProcessingOrderElement.Comp,
					ProcessingOrderElement.Gate,
					ProcessingOrderElement.Dynamics2,
					ProcessingOrderElement.Filter,
					ProcessingOrderElement.Dynamics1
				}
			},
			{
				AssignerRegularity.PerDspMaster, new[]
				{
					ProcessingOrderElement.EQ,
					ProcessingOrderElement.Fader2,
					ProcessingOrderElement.SimpleBusTrim,
					ProcessingOrderElement.Fader,
					ProcessingOrderElement.Comp,
					ProcessingOrderElement.Gate,
					ProcessingOrderElement.Dynamics2,
					ProcessingOrderElement.Filter,
					ProcessingOrderElement.Dynamics1
				}
			},
			{
				AssignerRegularity.PerProcessingChan, new[]
				{
					ProcessingOrderElement.Comp,
					ProcessingOrderElement.Gate,
					ProcessingOrderElement.Dynamics2
				}
			},
			{
				AssignerRegularity.PerDspDryStem, new[]
				{
					ProcessingOrderElement.Comp,
					ProcessingOrderElement.Gate,
					ProcessingOrderElement.Dynamics2
				}
			},
			{
				AssignerRegularity.PerDspDryAux, new[]
				{
					ProcessingOrderElement.Comp,
					ProcessingOrderElement.Gate,
					ProcessingOrderElement.Dynamics2
				}
			},
			{
				AssignerRegularity.PerDspDryMaster, new[]
				{
					ProcessingOrderElement.Comp,
					ProcessingOrderElement.Gate,
					ProcessingOrderElement.Dynamics2
				}
			},
			{
				AssignerRegularity.PerDspDryChan, new[]
				{
					ProcessingOrderElement.EQ,
					ProcessingOrderElement.Fader2,
					ProcessingOrderElement.SimpleBusTrim,
					ProcessingOrderElement.Fader,
					ProcessingOrderElement.Comp,
					ProcessingOrderElement.Gate,
					ProcessingOrderElement.Dynamics2,
					ProcessingOrderElement.Filter,
					ProcessingOrderElement.Dynamics1
				}
			},
			{
				AssignerRegularity.PerDspTalkbackChan, new[]
				{
					ProcessingOrderElement.EQ,
					ProcessingOrderElement.Fader2,
					ProcessingOrderElement.SimpleBusTrim,
					ProcessingOrderElement.Fader,
					ProcessingOrderElement.Comp,
					ProcessingOrderElement.Gate,
					ProcessingOrderElement.Dynamics2,
					ProcessingOrderElement.Filter,
					ProcessingOrderElement.Dynamics1
				}
			},
			{
				AssignerRegularity.SidechainArray, new[]
				{
					ProcessingOrderElement.EQ,
					ProcessingOrderElement.Fader2,
					ProcessingOrderElement.Comp,
					ProcessingOrderElement.Gate,
					ProcessingOrderElement.Dynamics2,
					ProcessingOrderElement.Filter,
					ProcessingOrderElement.Dynamics1
				}
			}
		};

		/// <summary>
		/// Exposed as ReplaceResource, with the same eleven keys as managedProcessingOrder.
		/// PerDspChan and PerProcessingChan use BusSummer alone, the stem, aux and master types use
		/// MatrixSummer then MultiInput, PerDspDryChan uses Input, and the talkback and sidechain
		/// types end with InsertA.
		/// </summary>
		static readonly Dictionary<AssignerRegularity, ProcessingOrderElement[]> routingProcessingOrder = new Dictionary<AssignerRegularity, ProcessingOrderElement[]>
		{
			{ AssignerRegularity.PerDspChan, new[] { ProcessingOrderElement.BusSummer } },
			{
				AssignerRegularity.PerDspStem, new[]
				{
					ProcessingOrderElement.MatrixSummer,
					ProcessingOrderElement.MultiInput
				}
			},
			{
				AssignerRegularity.PerDspAux, new[]
				{
					ProcessingOrderElement.MatrixSummer,
					ProcessingOrderElement.MultiInput
				}
			},
			{
				AssignerRegularity.PerDspMaster, new[]
				{
					ProcessingOrderElement.MatrixSummer,
					ProcessingOrderElement.MultiInput
				}
			},
			{ AssignerRegularity.PerProcessingChan, new[] { ProcessingOrderElement.BusSummer } },
			{
				AssignerRegularity.PerDspDryStem, new[]
				{
					ProcessingOrderElement.MatrixSummer,
					ProcessingOrderElement.MultiInput
				}
			},
			{
				AssignerRegularity.PerDspDryAux, new[]
				{
					ProcessingOrderElement.MatrixSummer,
					ProcessingOrderElement.MultiInput
				}
			},
			{
				AssignerRegularity.PerDspDryMaster, new[]
				{
					ProcessingOrderElement.MatrixSummer,
					ProcessingOrderElement.MultiInput
				}
			},
			{
				AssignerRegularity.PerDspDryChan, new[]
				{
					ProcessingOrderElement.Input
				}
			},
			{
				AssignerRegularity.PerDspTalkbackChan, new[]
				{
					ProcessingOrderElement.MatrixSummer,
					ProcessingOrderElement.InsertA
				}
			},
			{
				AssignerRegularity.SidechainArray, new[]
				{
					ProcessingOrderElement.InsertB,
					ProcessingOrderElement.InsertA
				}
			}
		};

		/// <summary>
		/// Starts empty and is exposed as ViewControl.
		/// </summary>
		static readonly Dictionary<AssignerRegularity, ProcessingOrderElement[]> extraProcessingOrder = new Dictionary<AssignerRegularity, ProcessingOrderElement[]>();

		/// <summary>
		/// Zero-length array returned by CloseReference, shared by every instance.
		/// </summary>
		static readonly PathProcessingLocation[] noProcessingLocations = {};

		/// <summary>
		/// Starts empty and is exposed as EditProject.
		/// </summary>
		static readonly Dictionary<AssignerRegularity, Dictionary<ProcessingOrderElement, PathProcessingLocation[]>> sectionPaths = new Dictionary<AssignerRegularity, Dictionary<ProcessingOrderElement, PathProcessingLocation[]>>();

		/// <summary>
		/// Bus routing assistant entries per source type, exposed as ExitGroup and scanned by
		/// HasDestinationFlag. Each entry names a destination type and an AutoSection. Apart from
		/// PerDspDryChan, the boolean arguments follow one pattern for PerStem, PerDryStem, PerAux
		/// and PerDryAux destinations and another for PerMaster and PerDryMaster. PerDspDryChan
		/// entries pass one more trailing argument. PerDspStem and PerDspDryStem route only to the
		/// two master destinations. The field must precede builderOptions, whose initializer reads
		/// it.
		/// </summary>
		static readonly Dictionary<AssignerRegularity, DirectoryContext.AssistantManager[]> assistantManagers = new Dictionary<AssignerRegularity, DirectoryContext.AssistantManager[]>
		{
			{
				AssignerRegularity.PerDspChan, new[]
				{
					new DirectoryContext.AssistantManager(AssignerRegularity.PerStem, AutoSection.Output, true, false, true, false, true, false, true, false, false, false, null, false)
					, new DirectoryContext.AssistantManager(AssignerRegularity.PerDryStem, AutoSection.DryStemBusRouting, true, false, true, false, true, false, true, false, false, false, null, false)
					, new DirectoryContext.AssistantManager(AssignerRegularity.PerAux, AutoSection.DspAuxBusRouting, true, false, true, false, true, false, true, false, false, false, null, false)
					, new DirectoryContext.AssistantManager(AssignerRegularity.PerDryAux, AutoSection.Delay, true, false, true, false, true, false, true, false, false, false, null, false)
					, new DirectoryContext.AssistantManager(AssignerRegularity.PerMaster, AutoSection.DspMasterBusRouting, false, false, false, false, true, false, false, false, false, false, null, false)
					, new DirectoryContext.AssistantManager(AssignerRegularity.PerDryMaster, AutoSection.DryMasterBusRouting, false, false, false, false, true, false, false, false, false, false, null, false)
				}
			},
			{
				AssignerRegularity.PerDspStem, new[]
				{
					new DirectoryContext.AssistantManager(AssignerRegularity.PerMaster, AutoSection.DspMasterBusRouting, false, false, false, false, true, false, false, false, false, false, null, false)
					, new DirectoryContext.AssistantManager(AssignerRegularity.PerDryMaster, AutoSection.DryMasterBusRouting, false, false, false, false, true, false, false, false, false, false, null, false)
				}
			},
			{
				AssignerRegularity.PerDspAux, new[]
				{
					new DirectoryContext.AssistantManager(AssignerRegularity.PerStem, AutoSection.Output, true, false, true, false, true, false, true, false, false, false, null, false)
					, new DirectoryContext.AssistantManager(AssignerRegularity.PerDryStem, AutoSection.DryStemBusRouting, true, false, true, false, true, false, true, false, false, false, null, false)
					, new DirectoryContext.AssistantManager(AssignerRegularity.PerAux, AutoSection.DspAuxBusRouting, true, false, true, false, true, false, true, false, false, false, null, false)
					, new DirectoryContext.AssistantManager(AssignerRegularity.PerDryAux, AutoSection.Delay, true, false, true, false, true, false, true, false, false, false, null, false)
					, new DirectoryContext.AssistantManager(AssignerRegularity.PerMaster, AutoSection.DspMasterBusRouting, false, false, false, false, true, false, false, false, false, false, null, false)
					, new DirectoryContext.AssistantManager(AssignerRegularity.PerDryMaster, AutoSection.DryMasterBusRouting, false, false, false, false, true, false, false, false, false, false, null, false)
				}
			},
			{
				AssignerRegularity.PerProcessingChan, new[]
				{
					new DirectoryContext.AssistantManager(AssignerRegularity.PerStem, AutoSection.Output, true, false, true, false, true, false, true, false, false, false, null, false)
					, new DirectoryContext.AssistantManager(AssignerRegularity.PerDryStem, AutoSection.DryStemBusRouting, true, false, true, false, true, false, true, false, false, false, null, false)
					, new DirectoryContext.AssistantManager(AssignerRegularity.PerAux, AutoSection.DspAuxBusRouting, true, false, true, false, true, false, true, false, false, false, null, false)
					, new DirectoryContext.AssistantManager(AssignerRegularity.PerDryAux, AutoSection.Delay, true, false, true, false, true, false, true, false, false, false, null, false)
					, new DirectoryContext.AssistantManager(AssignerRegularity.PerMaster, AutoSection.DspMasterBusRouting, false, false, false, false, true, false, false, false, false, false, null, false)
					, new DirectoryContext.AssistantManager(AssignerRegularity.PerDryMaster, AutoSection.DryMasterBusRouting, false, false, false, false, true, false, false, false, false, false, null, false)
				}
			},
			{
				AssignerRegularity.PerDspDryStem, new[]
				{
					new DirectoryContext.AssistantManager(AssignerRegularity.PerMaster, AutoSection.DspMasterBusRouting, false, false, false, false, true, false, false, false, false, false, null, false)
					, new DirectoryContext.AssistantManager(AssignerRegularity.PerDryMaster, AutoSection.DryMasterBusRouting, false, false, false, false, true, false, false, false, false, false, null, false)
				}
			},
			{
				AssignerRegularity.PerDspDryAux, new[]
				{
					new DirectoryContext.AssistantManager(AssignerRegularity.PerStem, AutoSection.Output, true, false, true, false, true, false, true, false, false, false, null, false)
					, new DirectoryContext.AssistantManager(AssignerRegularity.PerDryStem, AutoSection.DryStemBusRouting, true, false, true, false, true, false, true, false, false, false, null, false)
					, new DirectoryContext.AssistantManager(AssignerRegularity.PerAux, AutoSection.DspAuxBusRouting, true, false, true, false, true, false, true, false, false, false, null, false)
					, new DirectoryContext.AssistantManager(AssignerRegularity.PerDryAux, AutoSection.Delay, true, false, true, false, true, false, true, false, false, false, null, false)
					, new DirectoryContext.AssistantManager(AssignerRegularity.PerMaster, AutoSection.DspMasterBusRouting, false, false, false, false, true, false, false, false, false, false, null, false)
					, new DirectoryContext.AssistantManager(AssignerRegularity.PerDryMaster, AutoSection.DryMasterBusRouting, false, false, false, false, true, false, false, false, false, false, null, false)
				}
			},
			{
				AssignerRegularity.PerDspDryChan, new[]
				{
					new DirectoryContext.AssistantManager(AssignerRegularity.PerStem, AutoSection.Output, true, false, true, false, true, false, true, false, false, false, null, true, true)
					, new DirectoryContext.AssistantManager(AssignerRegularity.PerDryStem, AutoSection.DryStemBusRouting, true, false, true, false, true, false, true, false, false, false, null, true, true)
					, new DirectoryContext.AssistantManager(AssignerRegularity.PerAux, AutoSection.DspAuxBusRouting, true, false, true, false, true, false, true, false, false, false, null, true, true)
					, new DirectoryContext.AssistantManager(AssignerRegularity.PerDryAux, AutoSection.Delay, true, false, true, false, true, false, true, false, false, false, null, true, true)
					, new DirectoryContext.AssistantManager(AssignerRegularity.PerMaster, AutoSection.DspMasterBusRouting, false, false, false, false, true, false, false, false, false, false, null, false, true)
					, new DirectoryContext.AssistantManager(AssignerRegularity.PerDryMaster, AutoSection.DryMasterBusRouting, false, false, false, false, true, false, false, false, false, false, null, false, true)
				}
			}
		};

		/// <summary>
		/// Only PerStrip gets builder options: one BuilderOptions per PerDspChan assistant entry
		/// whose PerBusVariableGain is set, in the same order. Because this runs during type
		/// initialization and indexes assistantManagers, moving this field above that one would
		/// make type initialization fail on a null dictionary.
		/// </summary>
		static readonly Dictionary<AssignerRegularity, OutlineStack.BuilderOptions[]> builderOptions = new Dictionary<AssignerRegularity, OutlineStack.BuilderOptions[]>
		{
			{
				AssignerRegularity.PerStrip, assistantManagers[AssignerRegularity.PerDspChan].Where(p => p.PerBusVariableGain).Select(p => new OutlineStack.BuilderOptions(p)).ToArray()
			}
		};

		/// <summary>
		/// Exposed as UncheckBitmap. Keys are the PerStem, PerAux and PerMaster family and their
		/// dry counterparts, while slaveBusFeedPoints covers the PerDsp-prefixed types. Aux types
		/// offer seven feed points, and stem and master types offer three.
		/// </summary>
		static readonly Dictionary<AssignerRegularity, BusFeedPoint[]> masterBusFeedPoints = new Dictionary<AssignerRegularity, BusFeedPoint[]>
		{
			{ AssignerRegularity.PerStem, new[] { BusFeedPoint.PreEQ, BusFeedPoint.PostAll, BusFeedPoint.PostTrim } },
			{ AssignerRegularity.PerAux, new[] { BusFeedPoint.PreEQ, BusFeedPoint.PostAll, BusFeedPoint.PreFader, BusFeedPoint.PostFader, BusFeedPoint.PostInsertB, BusFeedPoint.PostInsertA, BusFeedPoint.PostTrim } },
			{ AssignerRegularity.PerMaster, new[] { BusFeedPoint.PreEQ, BusFeedPoint.PostInsertA, BusFeedPoint.PostTrim } },
			{ AssignerRegularity.PerDryStem, new[] { BusFeedPoint.PreEQ, BusFeedPoint.PostAll, BusFeedPoint.PostTrim } },
			{ AssignerRegularity.PerDryAux, new[] { BusFeedPoint.PreEQ, BusFeedPoint.PostAll, BusFeedPoint.PreFader, BusFeedPoint.PostFader, BusFeedPoint.PostInsertB, BusFeedPoint.PostInsertA, BusFeedPoint.PostTrim } },
			{ AssignerRegularity.PerDryMaster, new[] { BusFeedPoint.PreEQ, BusFeedPoint.PostInsertA, BusFeedPoint.PostTrim } }
		};

		/// <summary>
		/// Exposed as HideTreeNode. Each list holds the same points as the masterBusFeedPoints list
		/// of the same suffix, minus PreEQ and in a different order. For example, PerAux has seven
		/// points and PerDspAux the other six, starting with PostTrim.
		/// </summary>
		static readonly Dictionary<AssignerRegularity, BusFeedPoint[]> slaveBusFeedPoints = new Dictionary<AssignerRegularity, BusFeedPoint[]>
		{
			{ AssignerRegularity.PerDspStem, new[] { BusFeedPoint.PostAll, BusFeedPoint.PostTrim } },
			{ AssignerRegularity.PerDspAux, new[] { BusFeedPoint.PostTrim, BusFeedPoint.PostAll, BusFeedPoint.PreFader, BusFeedPoint.PostFader, BusFeedPoint.PostInsertB, BusFeedPoint.PostInsertA } },
			{ AssignerRegularity.PerDspMaster, new[] { BusFeedPoint.PostTrim, BusFeedPoint.PostInsertA } },
			{ AssignerRegularity.PerDspDryStem, new[] { BusFeedPoint.PostAll, BusFeedPoint.PostTrim } },
			{ AssignerRegularity.PerDspDryAux, new[] { BusFeedPoint.PostTrim, BusFeedPoint.PostAll, BusFeedPoint.PreFader, BusFeedPoint.PostFader, BusFeedPoint.PostInsertB, BusFeedPoint.PostInsertA } },
			{ AssignerRegularity.PerDspDryMaster, new[] { BusFeedPoint.PostTrim, BusFeedPoint.PostInsertA } }
		};

		/// <summary>
		/// Exposed as CloseBookmark. Only PerDspDryChan has a default, PostTrim, which is also one
		/// of its points in sourceBusFeedPoints, so a lookup for any other type finds no key.
		/// </summary>
		static readonly Dictionary<AssignerRegularity, BusFeedPoint> defaultBusFeedPoints = new Dictionary<AssignerRegularity, BusFeedPoint>
		{
			{ AssignerRegularity.PerDspDryChan, BusFeedPoint.PostTrim }
		};

		/// <summary>
		/// Exposed as ShowBitmap. PerDspChan and PerProcessingChan share the same five points, and
		/// PerDspDryChan has those five minus PreEQ.
		/// </summary>
		static readonly Dictionary<AssignerRegularity, BusFeedPoint[]> sourceBusFeedPoints = new Dictionary<AssignerRegularity, BusFeedPoint[]>
		{
			{
				AssignerRegularity.PerDspChan, new[]
				{
					BusFeedPoint.PreEQ,
					BusFeedPoint.PreFader,
					BusFeedPoint.PostAll,
					BusFeedPoint.PostInsertA,
					BusFeedPoint.PostTrim
				}
			},
			{
				AssignerRegularity.PerProcessingChan, new[]
				{
					BusFeedPoint.PreEQ,
					BusFeedPoint.PreFader,
					BusFeedPoint.PostAll,
					BusFeedPoint.PostInsertA,
					BusFeedPoint.PostTrim
				}
			},
			{
				AssignerRegularity.PerDspDryChan, new[]
				{
					BusFeedPoint.PreFader,
					BusFeedPoint.PostAll,
					BusFeedPoint.PostInsertA,
					BusFeedPoint.PostTrim
				}
			}
		};

		/// <summary>
		/// Exposed as NavigateTextFile. That property returns this HashSet itself, so an Add or
		/// Remove by a caller changes it for every instance.
		/// </summary>
		static readonly HashSet<AssignerRegularity> operatorRegularities = new HashSet<AssignerRegularity>
		{
			AssignerRegularity.PerDspStem,
			AssignerRegularity.PerDspDryStem,
			AssignerRegularity.PerDspAux,
			AssignerRegularity.PerDspDryAux
		};

		/// <summary>
		/// Caches for AllocateMemory, AllocateToolbar, FreeNode and ReplaceProcess, one per flag.
		/// HasDestinationFlag fills each entry once per type under syncRoot.
		/// </summary>
		static readonly Dictionary<AssignerRegularity, bool> muteOnPathCutCache = new Dictionary<AssignerRegularity, bool>();

		static readonly Dictionary<AssignerRegularity, bool> preFadeMuteOnFaderOffCache = new Dictionary<AssignerRegularity, bool>();

		static readonly Dictionary<AssignerRegularity, bool> preFadeMuteOnFaderOnCache = new Dictionary<AssignerRegularity, bool>();

		static readonly Dictionary<AssignerRegularity, bool> perBusControlEnableCache = new Dictionary<AssignerRegularity, bool>();

		/// <summary>
		/// Empty set substituted for enabledInputRegularities when an option is off.
		/// channelNameRegularities and offlineIndicationRegularities may both point at it.
		/// </summary>
		static readonly HashSet<AssignerRegularity> noRegularities = new HashSet<AssignerRegularity>();

		/// <summary>
		/// The two input types. TestRegistry checks the same pair directly, and the two
		/// option-dependent sets below are derived from this one.
		/// </summary>
		static readonly HashSet<AssignerRegularity> inputRegularities = new HashSet<AssignerRegularity>
		{
			AssignerRegularity.PerDspChan,
			AssignerRegularity.PerProcessingChan
		};

		/// <summary>
		/// Options are read once, at type initialization, so later changes to HasDryPaths are not
		/// seen. With HasDryPaths false, an input type whose IsDry() is true is dropped. With it
		/// true, both entries are kept.
		/// </summary>
		static readonly HashSet<AssignerRegularity> enabledInputRegularities = new HashSet<AssignerRegularity>(inputRegularities.Where(regularity => Options.Options.HasDryPaths || !regularity.IsDry()));

		/// <summary>
		/// Either the enabled input set itself or the empty set, chosen once at type
		/// initialization. CloseXmlFile tests membership, so turning HasChannelNameOptionSetting on
		/// later has no effect.
		/// </summary>
		static readonly HashSet<AssignerRegularity> channelNameRegularities = Options.Options.HasChannelNameOptionSetting ? enabledInputRegularities : noRegularities;

		/// <summary>
		/// Same pattern for HasOfflineIoIndication, read by ReduceSelection. This field and
		/// channelNameRegularities can end up as the same set instance.
		/// </summary>
		static readonly HashSet<AssignerRegularity> offlineIndicationRegularities = Options.Options.HasOfflineIoIndication ? enabledInputRegularities : noRegularities;

		/// <summary>
		/// Runs after every static field initializer above, which execute in textual order.
		/// Declaring an explicit static constructor also means initialization happens at first
		/// access to the type rather than at an earlier point the runtime might choose.
		/// </summary>
		static FunctionContext()
		{
			Initialize();
		}

		public FunctionContext()
		{
		}

		static void Initialize()
		{
		}

		/// <summary>
		/// Exposes the full, unfiltered block table. The List values are the live shared lists, so
		/// changing one also changes later results of GetProcessingBlockTypesIncluded and any list
		/// it has already handed out by reference.
		/// </summary>
		public IReadOnlyDictionary<AssignerRegularity, List<ProcessingBlockType>> AddTemplate => processingBlocksByRegularity;

		/// <summary>
		/// Computes once per type and caches. The table is read after IncreaseNode, so a master
		/// type reads its slave's list. Slave types then drop twelve fixed blocks, master types
		/// drop FaderBlock2, and other types get the table's own list. A type whose mapped value
		/// has no table entry leaves result null, and that null is cached and returned.
		/// </summary>
		public override IReadOnlyList<ProcessingBlockType> GetProcessingBlockTypesIncluded(AssignerRegularity regularity)
		{
			List<ProcessingBlockType> result;

			// The whole check, compute and add sequence runs under the lock. Two threads asking
			// for the same new type therefore cannot both reach Add, which would throw on the
			// duplicate key.
			lock (syncRoot)
			{
				if (!includedBlocksCache.TryGetValue(regularity, out result))
				{
					List<ProcessingBlockType> allIoPathBlocks;
					// Only the lookup key is mapped. The cache key below stays the original type,
					// so a master and its slave get separate cache entries even though both read
					// one table entry.
					if (processingBlocksByRegularity.TryGetValue(IncreaseNode(regularity), out allIoPathBlocks))
					{
						if (regularity.IsSlaveRegularity())
						{
							var noVisualBlocksInSlave = new List<ProcessingBlockType>
							{
								ProcessingBlockType.OutputBlock
								, ProcessingBlockType.MiscSettingsBlock
								, ProcessingBlockType.AltOutputBlock
								, ProcessingBlockType.FollowMainMixBlock
								, ProcessingBlockType.AfvBlock
								, ProcessingBlockType.DawChanBlock
								, ProcessingBlockType.CompBlock
								, ProcessingBlockType.GateBlock
								, ProcessingBlockType.BusSummerBlock
								, ProcessingBlockType.FilterBlock
								, ProcessingBlockType.Dynamics1Block
								, ProcessingBlockType.ColourBlock
							};
							// Except keeps the remaining blocks in table order and ignores
							// exclusions that are not present. For example, a slave type whose
							// lookup lands on the 27-block PerDspStem list loses only OutputBlock,
							// MiscSettingsBlock and GateBlock, leaving 24.
							result = allIoPathBlocks.Except(noVisualBlocksInSlave).ToList();
						}
						else if (regularity.IsMasterRegularity())
						{
							var noVisualBlocksInSlave = new List<ProcessingBlockType>
							{
								ProcessingBlockType.FaderBlock2
							};
							// For example, a master type whose slave is PerDspChan gets that
							// 27-block list minus FaderBlock2, so 26 blocks.
							result = allIoPathBlocks.Except(noVisualBlocksInSlave).ToList();
						}
						else
						{
							// No copy is made here. The caller receives the same List stored in
							// processingBlocksByRegularity, typed only as IReadOnlyList.
							result = allIoPathBlocks;
						}
					}

					// Reached on both the found and not-found paths, so a missing table entry is
					// stored as null and later calls return null without looking again.
					includedBlocksCache.Add(regularity, result);
				}
			}

			// Assigned inside the lock but returned after it is released. The list is never
			// changed here after being cached, so reading it outside the lock does not race with
			// this class.
			return result;
		}

		/// <summary>
		/// Returns a fresh set of the deactivatable blocks present in the type's list, looking the
		/// type up as given without IncreaseNode. It is called by deactivatableBlocksByRegularity's
		/// initializer during type initialization, so it may only rely on fields declared above
		/// that one.
		/// </summary>
		public static HashSet<ProcessingBlockType> CloneStub(AssignerRegularity regularity)
		{
			IEnumerable<ProcessingBlockType> knownOperations;
			if (processingBlocksByRegularity.TryGetValue(regularity, out List<ProcessingBlockType> allPathBlocks))
			{
				// Intersect yields the items of deactivatableBlocks that also occur in the list,
				// each once. The HashSet built below copies them, so the result shares storage
				// with neither input.
				knownOperations = deactivatableBlocks.Intersect(allPathBlocks);
			}
			else
			{
				// A type without a block list gets an empty set rather than null, which is why the
				// GpiArray and PerMeterBridgeSlot entries are empty.
				knownOperations = Enumerable.Empty<ProcessingBlockType>();
			}
			return new HashSet<ProcessingBlockType>(knownOperations);
		}

		/// <summary>
		/// Returns the deactivatable blocks for the type after IncreaseNode, or
		/// noDeactivatableBlocks when HasDeactivatablePathDsp is off. The returned set is a stored
		/// instance, not a copy. RemoveResource uses it for membership tests.
		/// </summary>
		public static HashSet<ProcessingBlockType> ReplaceVector(AssignerRegularity regularity)
		{
			AssignerRegularity aliasGroup = IncreaseNode(regularity);
			HashSet<ProcessingBlockType> topLevelPathBlocks;
			// The option is read on every call, unlike the input-type sets that are fixed at type
			// initialization.
			if (Options.Options.HasDeactivatablePathDsp)
			{
				// noDeactivatableBlocks is passed as the fallback for a mapped type with no entry
				// in the table.
				topLevelPathBlocks = deactivatableBlocksByRegularity.TryGetValueOrDefault(aliasGroup, noDeactivatableBlocks);
			}
			else
			{
				topLevelPathBlocks = noDeactivatableBlocks;
			}

			return topLevelPathBlocks;
		}

		#region Managed DSP ProcessingOrder

		/// <summary>
		/// These three expose the static order tables through read-only dictionary views. The
		/// arrays inside stay writable and are shared by all instances.
		/// </summary>
		public IReadOnlyDictionary<AssignerRegularity, ProcessingOrderElement[]> ExtractSolution => managedProcessingOrder;

		public IReadOnlyDictionary<AssignerRegularity, ProcessingOrderElement[]> ReplaceResource => routingProcessingOrder;

		public IReadOnlyDictionary<AssignerRegularity, ProcessingOrderElement[]> ViewControl => extraProcessingOrder;

		#endregion

		#region Managed DSP SectionPath

		/// <summary>
		/// Exposes sectionPaths, which starts empty. The inner dictionaries are not wrapped, so
		/// they would be writable by callers.
		/// </summary>
		public IReadOnlyDictionary<AssignerRegularity, Dictionary<ProcessingOrderElement, PathProcessingLocation[]>> EditProject => sectionPaths;

		public IReadOnlyList<PathProcessingLocation> CloseReference => noProcessingLocations;

		#endregion

		/// <summary>
		/// Exposes assistantManagers. Editing entries would change the four flag queries only for
		/// types not yet cached.
		/// </summary>
		public IReadOnlyDictionary<AssignerRegularity, DirectoryContext.AssistantManager[]> ExitGroup => assistantManagers;

		#region DSP Assignments

		/// <summary>
		/// Holds only the PerStrip entry built at type initialization.
		/// </summary>
		public IReadOnlyDictionary<AssignerRegularity, OutlineStack.BuilderOptions[]> ViewActivator => builderOptions;

		#endregion

		/// <summary>
		/// The four feed-point views return the static tables directly. Each table has its own key
		/// set, so a type that is valid in one view may be absent from another.
		/// </summary>
		public IReadOnlyDictionary<AssignerRegularity, BusFeedPoint[]> UncheckBitmap => masterBusFeedPoints;

		public IReadOnlyDictionary<AssignerRegularity, BusFeedPoint[]> HideTreeNode => slaveBusFeedPoints;

		public IReadOnlyDictionary<AssignerRegularity, BusFeedPoint> CloseBookmark => defaultBusFeedPoints;

		public IReadOnlyDictionary<AssignerRegularity, BusFeedPoint[]> ShowBitmap => sourceBusFeedPoints;

		/// <summary>
		/// Tests whether a block is deactivatable for a type, giving false whenever
		/// HasDeactivatablePathDsp is off.
		/// </summary>
		public static bool RemoveResource(AssignerRegularity regularity, ProcessingBlockType blockType)
		{
			// A slave is replaced by its master here, and ReplaceVector then applies IncreaseNode
			// to that value. A non-slave goes straight to ReplaceVector's own mapping.
			AssignerRegularity aliasGroup = regularity.IsSlaveRegularity() ? regularity.GetMasterRegularity() : regularity;
			HashSet<ProcessingBlockType> topLevelPathBlocks = ReplaceVector(aliasGroup);
			// For example, with the option on, a type that ends up mapped to PerDspChan gives true
			// for EQBlock and false for FaderBlock.
			return topLevelPathBlocks.Contains(blockType);
		}

		/// <summary>
		/// Returns 0 for slave types and for PerStrip, PerToneBus and PerIdentBus, and -10000 for
		/// every other type. Slaves are tested first and no IncreaseNode mapping is applied, so a
		/// master type gets -10000 unless it is one of the three named types.
		/// </summary>
		public static double RebuildBookmark(AssignerRegularity regularity)
		{
			double result;
			if (regularity.IsSlaveRegularity())
			{
				result = 0;
			}
			else if (regularity == AssignerRegularity.PerStrip
				|| regularity == AssignerRegularity.PerToneBus
				|| regularity == AssignerRegularity.PerIdentBus)
			{
				result = 0;
			}
			else
			{
				result = -10000;
			}
			return result;
		}

		public static bool SearchPath(AssignerRegularity regularity)
		{
			// The && short-circuits, so NodeDictionary.UpdateStub is not called when
			// HasProductionAutomation is off.
			return Options.Options.HasProductionAutomation && NodeDictionary.UpdateStub(regularity);
		}

		/// <summary>
		/// Returns false for every type without reading the argument, as do ReduceProcess and
		/// BatchBuildGroup below.
		/// </summary>
		public static bool RemoveXmlFile(AssignerRegularity regularity)
		{
			return false;
		}

		public static bool ReduceProcess(AssignerRegularity regularity)
		{
			return false;
		}

		public static bool BatchBuildGroup(AssignerRegularity regularity)
		{
			return false;
		}

		/// <summary>
		/// True when IncreaseNode yields PerDspMaster: either PerDspMaster itself when it is not a
		/// master type, or a master type whose slave is PerDspMaster.
		/// </summary>
		public static bool SaveStub(AssignerRegularity regularity)
		{
			return IncreaseNode(regularity) == AssignerRegularity.PerDspMaster;
		}

		/// <summary>
		/// Compares the type as given, without IncreaseNode, so only PerStrip itself qualifies.
		/// ViewBuilder applies the same test.
		/// </summary>
		public static bool FindToolbox(AssignerRegularity regularity)
		{
			return regularity == AssignerRegularity.PerStrip;
		}

		public static bool ViewBuilder(AssignerRegularity regularity)
		{
			return regularity == AssignerRegularity.PerStrip;
		}

		/// <summary>
		/// After IncreaseNode, true only for PerDspChan and PerProcessingChan, the same pair listed
		/// in inputRegularities, but without the option filtering applied there.
		/// </summary>
		public static bool TestRegistry(AssignerRegularity regularity)
		{
			var aliasGroup = IncreaseNode(regularity);
			return aliasGroup == AssignerRegularity.PerDspChan || aliasGroup == AssignerRegularity.PerProcessingChan;
		}

		/// <summary>
		/// True for the stem, aux and master DSP types and their three dry counterparts after
		/// mapping. Every other type, including channels, strips and clocks, returns false.
		/// </summary>
		public static bool ListXmlFile(AssignerRegularity regularity)
		{
			switch (IncreaseNode(regularity))
			{
				case AssignerRegularity.PerDspStem:
				case AssignerRegularity.PerDspAux:
				case AssignerRegularity.PerDspMaster:
				case AssignerRegularity.PerDspDryStem:
				case AssignerRegularity.PerDspDryAux:
				case AssignerRegularity.PerDspDryMaster:
					return true;
				default:
					return false;
			}
		}

		#region Operators

		/// <summary>
		/// Returns the mutable set itself, typed as HashSet rather than a read-only view.
		/// </summary>
		public HashSet<AssignerRegularity> NavigateTextFile => operatorRegularities;

		#endregion

		/// <summary>
		/// After mapping, PerDspDryChan yields Dynamics2Block. Every other type, including one with
		/// no block list, yields InsertBlockB.
		/// </summary>
		public static ProcessingBlockType DisableIcon(AssignerRegularity regularity)
		{
			switch (IncreaseNode(regularity))
			{
				case AssignerRegularity.PerDspDryChan:
					return ProcessingBlockType.Dynamics2Block;
				default:
					return ProcessingBlockType.InsertBlockB;
			}
		}

		/// <summary>
		/// Computes and caches whether any destination rule aimed at this type sets the flag picked
		/// by the predicate. A slave is mapped to its master first, because rules name master types
		/// in DestMasterRegularity. Each flag has its own cache, keyed by the type as passed in. The
		/// check and fill run under syncRoot.
		/// </summary>
		static bool HasDestinationFlag(AssignerRegularity regularity, Func<DirectoryContext.AssistantManager, bool> predicate, Dictionary<AssignerRegularity, bool> cache)
		{
			bool result;
			lock (syncRoot)
			{
				if (!cache.TryGetValue(regularity, out result))
				{
					AssignerRegularity aliasName = regularity.IsSlaveRegularity()
						? regularity.GetMasterRegularity()
						: regularity;
					// Walks all 34 entries across every source type, stopping at the first match,
					// so the answer is true if any source routes to this destination with the
					// chosen flag set.
					result = assistantManagers.SelectMany(p => p.Value).Any(p => p.DestMasterRegularity == aliasName && predicate(p));
					// Add throws if the key is already present. The TryGetValue miss just above guards
					// against that because the lock lets only one thread fill the cache at a time.
					cache.Add(regularity, result);
				}
			}
			return result;
		}

		/// <summary>
		/// Each flag helper pairs one AssistantManager property with its own cache. Adding a flag
		/// needs a separate cache dictionary, because sharing one would return another flag's
		/// stored answer for the same type.
		/// </summary>
		public static bool AllocateMemory(AssignerRegularity regularity)
		{
			return HasDestinationFlag(regularity, p => p.UseDestMuteOnPathCut, muteOnPathCutCache);
		}

		public static bool AllocateToolbar(AssignerRegularity regularity)
		{
			return HasDestinationFlag(regularity, p => p.UseDestPreFadeMuteOnFaderOff, preFadeMuteOnFaderOffCache);
		}

		public static bool FreeNode(AssignerRegularity regularity)
		{
			return HasDestinationFlag(regularity, p => p.UseDestPreFadeMuteOnFaderOn, preFadeMuteOnFaderOnCache);
		}

		/// <summary>
		/// Same pattern for UseDestPerBusControlEnable.
		/// </summary>
		public static bool ReplaceProcess(AssignerRegularity regularity)
		{
			return HasDestinationFlag(regularity, p => p.UseDestPerBusControlEnable, perBusControlEnableCache);
		}

		/// <summary>
		/// Membership in channelNameRegularities after mapping. It is false for every type when
		/// HasChannelNameOptionSetting was off at type initialization.
		/// </summary>
		public static bool CloseXmlFile(AssignerRegularity regularity)
		{
			return channelNameRegularities.Contains(IncreaseNode(regularity));
		}

		/// <summary>
		/// Same pattern using offlineIndicationRegularities, so it is false for every type when
		/// HasOfflineIoIndication was off at type initialization.
		/// </summary>
		public static bool ReduceSelection(AssignerRegularity regularity)
		{
			return offlineIndicationRegularities.Contains(IncreaseNode(regularity));
		}

		/// <summary>
		/// Maps a master type to its slave and leaves every other type unchanged, so a master
		/// shares its slave's table entries. RemoveResource and HasDestinationFlag map the other
		/// way, from slave to master, before their own lookups.
		/// </summary>
		public static AssignerRegularity IncreaseNode(AssignerRegularity regularity)
		{
			return regularity.IsMasterRegularity()
				? regularity.GetSlaveRegularity()
				: regularity;
		}
	}
}
