/*
 * Publishes the remaining dual-domain bandwidth headroom for each Dante direction as a function
 * value and posts a status-bar warning when a direction reaches zero. The exported loader's
 * constructor creates one HeadroomFunction for the receive (Destination) flow and one for the
 * transmit (Source) flow. Each function subscribes to the reporter's UsageChanged event, sends its
 * current value at once, and then resends only when the headroom for its own direction has
 * changed.
 */
using System;
using System.ComponentModel.Composition;
using SolraLor.GenericControl;
using PRIRORA.AssignerLib;
using PRIRORA.DualDomainRouting.Reporting;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.ConsoleRouting;
using PRIRORA.StatusBarLib;
using PRIRORA.UtilsLib;

namespace LiveAudioServer
{
	[Export(typeof(SymbolContextStubLoader))]
	internal sealed class DualDomainHeadroomFunctions : SymbolContextStubLoader
	{
		[ImportingConstructor]
		private DualDomainHeadroomFunctions(AggregatedProjectedResourcesUsageReporter reporter)
		{
			foreach (SignalFlows flow in new [] { SignalFlows.Destination, SignalFlows.Source })
			{
				// The new object is not stored here; the handler it attaches to UsageChanged keeps
				// it referenced for as long as the reporter is.
				new HeadroomFunction(reporter, flow);
			}
		}
		private sealed class HeadroomFunction : FunctionDictionaryRegistryTree
		{
			private readonly IReportsDualDomainResourcesUsage _reporter;
			private readonly SignalFlows _flow;

			/// <summary>
			/// Null until the first send, so the first update always reaches the displays even when
			/// the headroom is zero.
			/// </summary>
			private uint? _lastCounter;

			public HeadroomFunction(IReportsDualDomainResourcesUsage reporter, SignalFlows flow)
				: base(BuildFunctionId(flow))
			{
				_reporter = reporter;
				_flow = flow;

				SetOutputValidity(OutputValidity.Clock, true);

				reporter.UsageChanged += OnUsageChanged;
				UpdateHeadroom();
			}
			private static FunctionId BuildFunctionId(SignalFlows flow)
			{
				// The flow's enum name is appended, giving one id per direction, such as
				// "DualDomainRoutingHeadroom.DanteSource".
				return new FunctionId(
					String.Format("DualDomainRoutingHeadroom.Dante{0}", flow),
					AssignerRegularity.DualDomain,
					0,
					0);
			}
			private uint GetHeadroom()
			{
				return _reporter.Usage.BandwidthUsageByDanteDirection[_flow].Headroom;
			}
			private string DirectionName
			{
				get
				{
					switch (_flow)
					{
						case SignalFlows.Source:
							return "transmit";
						case SignalFlows.Destination:
							return "receive";
						default:
							// Only Source and Destination are given names, and the constructor
							// creates functions for just those two flows.
							throw new ArgumentOutOfRangeException();
					}
				}
			}

			private void UpdateHeadroom()
			{
				uint value = GetHeadroom();
				if (_lastCounter != null && _lastCounter == value)
				{
					return;
				}

				SendToDisplays(new IntValueEventArgs((int)value));
				_lastCounter = value;

				// Unchanged values return early above, so the warning fires once per arrival at
				// zero. For example, a change from 1 to 0 warns, and a later update that is still
				// 0 does not.
				if (_lastCounter == 0)
				{
					StatusBar.ServerDictionaryRegistryTree.DeployDeviceAndTestStream(
						new WarningMsgEventArgs(
							"Last dual-domain channel has been allocated on the Dante " + DirectionName + " side.",
							15));
				}
			}
			private void OnUsageChanged(object sender, EventArgs e)
			{
				UpdateHeadroom();
			}
		}
	}
}
