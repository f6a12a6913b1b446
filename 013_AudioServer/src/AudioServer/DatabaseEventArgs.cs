/*
 * Tracks which monitor input (MainA, MainB or RecordReturn) the owning path has selected and
 * builds a map from each input to its DSP destination once the path's regularity is created. Route
 * changes on the selected input's destination and changes to the input selection both lead to
 * SendOutActiveInputsWanted. InsertConfig gathers global tag UIDs from the source domains routed
 * to that destination, and subscribes one static handler for global tag changes. QuotePath sets a
 * lock flag and registers or removes a shared lockdown token on the selected input's destination
 * domain. Until the map exists, lookups yield null or empty results and inhibit updates do
 * nothing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using PRIRORA.AudioServer.Common;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.AudioServer.PathLib;
using PRIRORA.ConsoleIO;
using PRIRORA.ConsoleRouting;
using PRIRORA.ConsoleRouting.Lockdown;
using PRIRORA.DspIO;
using PRIRORA.GenericFunctionLib;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Tagging;
using PRIRORA.NetworkTypes;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using XmlFileHelper = AudioServer.InputProcessingBlock;
using Path = PRIRORA.AudioServer.PathLib.Path;
using RoutingAssignerArgs = PRIRORA.NetworkTypes.RoutingAssignerArgs;

namespace AudioServer
{
	[SuppressMessage("Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable")]
	internal class DatabaseEventArgs : ProcessingBlock
	{
		private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("InputRouteControlProcessingBlock", SourceLevels.Warning);
		private readonly XmlFileHelper inputSelectBlock;
		private readonly SelectionResolver inputPath;
		/// <summary>
		/// Null until OnParentPathInitCompleted runs, so every reader checks it first.
		/// </summary>
		private Dictionary<XmlFileHelper.Input, IDspDest> inputDestMap;
		private bool isClientLockedToInput;
		/// <summary>
		/// Inputs whose destination currently holds the lockdown token. The registry is called only
		/// when an input enters or leaves this set.
		/// </summary>
		private readonly HashSet<XmlFileHelper.Input> inhibitedInputs = new HashSet<XmlFileHelper.Input>();
		private readonly object inhibitLock = new object();

		/// <summary>
		/// Static, so all instances register the same token object against their own destination
		/// addresses.
		/// </summary>
		private static readonly ControlSettings dspLockToken = new ControlSettings("PathLive");
		/// <summary>
		/// Holds 0 or 1, and only the caller that moves it from 0 to 1 subscribes
		/// OnAnyGlobalTagsChanged. It is never reset.
		/// </summary>
		private static int globalTagsSubscribed = 0;

		public DatabaseEventArgs(AssignerRegularity regularity, int instance, Path owningPath)
			: base(regularity, instance, AutoSection.InputRoute)
		{
			// Both results come from "as" casts, so either is null when the path has no monitor
			// block or is not a SelectionResolver.
			inputSelectBlock = owningPath.GetProcessingBlock(Path.ProcessingBlockType.MonitorBlock) as XmlFileHelper;
			inputPath = owningPath as SelectionResolver;
			if (inputSelectBlock == null || inputPath == null)
			{
				traceSource.TraceEvent(TraceEventType.Error, 0, "Constructor passed invalid Path (path {0}, input block {1})", owningPath, inputSelectBlock);
				PriroraAssert.Assert(false);
			}

			else
			{
				inputSelectBlock.namesCache += OnInputSelectMappingDirty;
			}
			// The map is built later because the path's destinations are read only once its
			// regularity has been created.
			DiskLoader.IncreaseProject.CallWhenRegularityCreated(owningPath.Regularity, OnParentPathInitCompleted);
		}

		private void OnParentPathInitCompleted(AssignerRegularity regularity)
		{
			if (inputDestMap != null)
			{
				traceSource.TraceEvent(TraceEventType.Error, 0, "ParentPathInitCompleted called more than once...");
				PriroraAssert.Assert(false);
				return;
			}
			Dictionary<XmlFileHelper.Input, IDspDest> inputMap = new Dictionary<XmlFileHelper.Input, IDspDest>();

			foreach (ProcessScope mixDest in inputPath.ShowDevice)
			{
				XmlFileHelper.Input? inputNullable = null;
				// Routing points other than these three leave inputNullable null and are skipped.
				switch (mixDest.RoutingPoint)
				{
					case RoutingAssignerArgs.RoutingPoint.MainA:
						inputNullable = XmlFileHelper.Input.MainA;
						break;
					case RoutingAssignerArgs.RoutingPoint.MainB:
						inputNullable = XmlFileHelper.Input.MainB;
						break;
					case RoutingAssignerArgs.RoutingPoint.RecordReturn:
						inputNullable = XmlFileHelper.Input.RecordReturn;
						break;
				}
				if (inputNullable.HasValue)
				{
					// Dictionary.Add throws if two destinations share a routing point.
					inputMap.Add(inputNullable.Value, (IDspDest)mixDest);
					DspSignalRouter routerManager = DeviceEnvironment.Instance.Services.Get<DspSignalRouter>();
					routerManager.GetInputRouteMonitor((IDspDest)mixDest).RoutesChanged += OnRoutesChanged;
				}
			}

			// The map is published only once it is complete, so other methods see either null or
			// the full map.
			inputDestMap = inputMap;
		}

		private void OnRoutesChanged(object sender, RoutesEventArgs<IDspDest> e)
		{
			DomainRoutesMonitor<IDspDest> sourceMonitor = sender as DomainRoutesMonitor<IDspDest>;
			if (sourceMonitor != null)
			{
				// Route changes on destinations of unselected inputs are ignored.
				if (sourceMonitor.Routable == GetCurrentInputsAssociatedDspDest())
				{
					SendOutActiveInputsWanted();
				}
			}
			else
			{
				PriroraAssert.Assert(false);
			}
		}

		private void OnInputSelectMappingDirty()
		{
			// The selection may have moved, so the token has to follow the new input.
			if (isClientLockedToInput)
			{
				SetRoutingInputControlInhibitStates();
			}
			SendOutActiveInputsWanted();
		}

		private IDspDest GetCurrentInputsAssociatedDspDest()
		{
			IDspDest mixDest = null;
			XmlFileHelper.Input currentInput = inputSelectBlock.AddPackage;
			if (inputDestMap != null)
			{
				// If the input is unmapped, TryGetValue leaves mixDest null.
				inputDestMap.TryGetValue(currentInput, out mixDest);
			}
			return mixDest;
		}

		private IEnumerable<Domain> GetMultipleEndpointDomainsForAddress(DomainsManager domainsManager, Address parentAddress)
		{
			// Yields the domain at the address and the one at its nested address. Either may be
			// null and is dropped by the caller's WhereNotNull.
			yield return domainsManager.GetDomain(parentAddress);

			yield return domainsManager.GetDomain(parentAddress.CreateNester());
		}
        private Domain[] GetCurrentInputCurrentRoutingSourceDomain()
        {
			Domain[] sourceDomains = Array.Empty<Domain>();

			IDspDest activeDestination = GetCurrentInputsAssociatedDspDest();
			if (activeDestination != null)
			{
				Domain destinationDomain = LocalAudioIORegistry.Instance.DspIoRegistry.Dests.GetDomain(activeDestination);
				if (destinationDomain != null)
				{
					// Routes into the destination domain give source addresses, and each address
					// gives two candidate domains. Each domain's alias is taken, NoAlias entries
					// are dropped, and each alias is rebuilt as a HostID, SubHost, Slot address.
					// Distinct merges repeats before the addresses are resolved back to domains.
					// Example: two routes whose sources alias the same slot yield one domain.
					sourceDomains = RouteDatabase.Instance.GetRoutesWithinDomain(destinationDomain.Address, RoutingAssignerArgs.IoStyle.Destination)
					                             .Select(r => r.Source.Address)
					                             .Select(addr => GetMultipleEndpointDomainsForAddress(NetManager.Instance.Domains, addr))
					                             .SelectMany(x => x)
					                             .WhereNotNull()
						                         .Select(a => a.AliasedBy)
					                             .Where(a => a != Domain.NoAlias)
					                             .Select(a => { return new Address(a.HostID, a.SubHost, a.Slot);})
					                             .Distinct()
					                             .Select(a => NetManager.Instance.Domains.GetDomain(a))
					                             .WhereNotNull()
					                             .ToArray();
				}
			}
			else
			{
				// With no destination, an empty array is returned.
				traceSource.TraceEvent(TraceEventType.Information, 0,
				                       "GetCurrentInputCurrentRoutingSourceDomain no routing dest for {0} current input.",
				                       inputPath);
			}

			return sourceDomains;
        }

        public HashSet<int> InsertConfig()
		{
			HashSet<int> activeUids = new HashSet<int>();

			// A path not in use returns an empty set.
			if (inputPath.InUse)
			{
				// Exchange returns the old value, so only the first caller across all instances
				// sees 0.
				if (Interlocked.Exchange(ref globalTagsSubscribed, 1) == 0)
				{
					LogicalDevicesGlobalTags.ChangesReporter.AnyGlobalTagsChanged += OnAnyGlobalTagsChanged;
				}
				var sourceDomains = GetCurrentInputCurrentRoutingSourceDomain();
				foreach (Domain sourceDomain in sourceDomains)
				{
					if(sourceDomain.Tags != null)
					{
						foreach (ITag tag in sourceDomain.Tags)
						{
							// Only GlobalTagReference tags count. The HashSet merges UIDs that
							// appear in more than one domain.
							GlobalTagReference reference = tag as GlobalTagReference;
							if (reference != null)
							{
								GlobalTag globalTag = reference.GlobalTag;
								if (globalTag == null)
								{
									PriroraAssert.Assert(false, "Failed to resolve GlobalTagReference into GlobalTag");
								}
								else
								{
									activeUids.Add(globalTag.Uid);
								}
							}
						}
					}
				}
			}
			return activeUids;
		}

		private void SendOutActiveInputsWanted()
		{
			// inputPath is the same object that was passed as a Path, so this cast holds.
			XmlFileDesigner.InsertEmulator((Path)inputPath);
		}

		private static void OnAnyGlobalTagsChanged(object sender, EventArgs e)
		{
			// This handler is static and shared by all instances, so it passes no path.
			XmlFileDesigner.InsertEmulator();
		}

		private void SetInputDestControlInhibit(IDspDest dest, bool inhibit)
		{

			// If the destination has no domain, nothing is registered or removed.
			Domain routeDomain = LocalAudioIORegistry.Instance.DspIoRegistry.Dests.GetDomain(dest);
			if (routeDomain != null)
			{
				Address address = routeDomain.Address;
				ControlSettings lockToken = dspLockToken;
				if (inhibit)
				{
					Singleton<LockdownRegistry>.Instance.RegisterTokenAgainstAddress(lockToken, address);
				}
				else
				{
					Singleton<LockdownRegistry>.Instance.DeregisterTokenFromAddress(lockToken, address);
				}
			}
		}

		private void SetRoutingInputControlInhibitStates()
		{
			if (inputDestMap != null)
			{
				foreach (XmlFileHelper.Input input in inputDestMap.Keys)
				{
					// Only the selected input is inhibited, and only while locked. Example: locked
					// with MainB selected gives MainB true and MainA and RecordReturn false.
					bool newInhibitState = isClientLockedToInput && input == inputSelectBlock.AddPackage;

					// Stays null unless the desired state differs from the recorded one.
					bool? mixNullable = null;
					// The lock covers only the set update. The registry call happens outside it.
					lock (inhibitLock)
					{
						if (inhibitedInputs.Contains(input) != newInhibitState)
						{
							mixNullable = newInhibitState;

							if (newInhibitState)
							{
								inhibitedInputs.Add(input);
							}
							else
							{
								inhibitedInputs.Remove(input);
							}
						}
					}

					if (mixNullable != null)
					{
						IDspDest mixDest;

						if (inputDestMap.TryGetValue(input, out mixDest))
						{
							SetInputDestControlInhibit(mixDest, mixNullable.Value);
						}
						else
						{
							traceSource.TraceEvent(TraceEventType.Error, 0, "UpdateRoutingInputInhibits failed to find DspDest for input {0}", input);
						}
					}
				}
			}
		}

		public void QuotePath(bool locked)
		{
			isClientLockedToInput = locked;
			// Applies the new flag to every mapped input at once.
			SetRoutingInputControlInhibitStates();
		}

		private sealed class ControlSettings : RoutingLockdownToken
		{
			private readonly string displayName;

			public ControlSettings(string name)
				: base(true)
			{
				displayName = name;
			}

			public override string DisplayName
			{
				get
				{
					return displayName;
				}
			}
		}
	}
}
