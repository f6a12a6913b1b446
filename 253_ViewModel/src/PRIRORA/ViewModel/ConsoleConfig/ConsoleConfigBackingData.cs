using System;
using System.Collections.Generic;
using System.Linq;
using Options;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UIConfig;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UtilsLib;

namespace PRIRORA.ViewModel.ConsoleConfig
{
	using static ConsoleConfigurationUtils;

	/// <summary>
	/// Stored console setup of path types, pools, collections and optional matrices. ApplyUpdates
	/// compares an edited copy against it and requests only the differences.
	/// </summary>
	public class ConsoleConfigBackingData : PRIRORA.UIFramework.ViewModel
	{
		private static readonly SeverityTraceSource ProgramSwitch = new SeverityTraceSource("ConsoleConfigBackingData");

		private readonly ApplyProgress applyProgress;
		private List<BackingDataPathPoolViewModel> pathPools;
		private List<PathTypeDetailsViewModel> pathTypes;
		private Dictionary<PathTypeName, BackingDataPathCollectionViewModel> pathCollections;
		private BackingDataMatricesViewModel matrices;

		/// <summary>
		/// Gets the path collections.
		/// </summary>
		/// <value>The path collections.</value>
		public Dictionary<PathTypeName, BackingDataPathCollectionViewModel> PathCollections 
		{ 
			get 
			{ 
				return this.pathCollections;
			} 
			private set 
			{ 
				this.pathCollections = value;
			} 
		}
		/// <summary>
		/// Gets the matrices.
		/// </summary>
		/// <value>The matrices.</value>
		public BackingDataMatricesViewModel Matrices 
		{ 
			get 
			{ 
				return this.matrices;
			} 
			private set 
			{ 
				this.matrices = value;
			} 
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ConsoleConfigBackingData"/> class.
		/// </summary>
		/// <param name="feedback">Feedback handler.</param>
		public ConsoleConfigBackingData(ApplyProgress feedback, ICreatesPathTypeDetailsViewModel pathTypeDetailsVmCreator = null)
		{
			applyProgress = feedback;

			if(Options.Options.HasMatrices)
			{
				Matrices = new BackingDataMatricesViewModel(feedback);
			}

			// The order matters. Path types look up their pool, so pools must exist first, and
			// collections are built from the finished path type list.
			FindTextFileAndAddCommand();
			ExtractDockingPaneAndAddCommand(pathTypeDetailsVmCreator);
			ConnectTeltanexAndAddCommand();

			Singleton<ConsoleConfigManagerClient>.Instance.SetApplyProgress(applyProgress);
		}

		/// <summary>
		/// Instantiates PathPoolViewModels.
		/// </summary>
		private void FindTextFileAndAddCommand()
		{
			pathPools = new List<BackingDataPathPoolViewModel>();

			foreach(var pair in PathTypesToPathPoolMap())
			{
				pathPools.Add(new BackingDataPathPoolViewModel(pair.Key, pair.Value));
			}
		}

		/// <summary>
		/// Instantiates and fills the path type list.
		/// </summary>
		private void ExtractDockingPaneAndAddCommand(ICreatesPathTypeDetailsViewModel nameToken = null)
		{
			pathTypes = new List<PathTypeDetailsViewModel>();

			foreach (PathTypeName pathTypeName in AllPathTypeNames())
			{
				PathTypeDetailsViewModel pathTypeDetailsViewModel = (nameToken == null) ?
					new PathTypeDetailsViewModel(pathTypeName) :
					nameToken.CreatePathTypeDetailsViewModel(pathTypeName);

				pathTypes.Add(pathTypeDetailsViewModel);

				BackingDataPathPoolViewModel pathPool = DisconnectClientAndAddCommand(pathTypeName);

				if (pathPool != null)
				{
					// Changes to the pool's maximum in-use count are pushed to every path type
					// that belongs to that pool.
					pathPool.MaxAvailableInUsePaths.IntValueChanged += pathTypeDetailsViewModel.MaxAvailableInUsePathsChanged;
				}
			}
		}

		private BackingDataPathPoolViewModel DisconnectClientAndAddCommand(PathTypeName nameToken)
		{
			// Returns the first pool whose types include this name, or null when no pool claims
			// it; a type without a pool is not linked.
			return pathPools.FirstOrDefault(pool => pool.BelongingPathTypesByName.Contains(nameToken));
		}

		/// <summary>
		/// Instantiates path collections.
		/// </summary>
		private void ConnectTeltanexAndAddCommand()
		{
			PathCollections = new Dictionary<PathTypeName, BackingDataPathCollectionViewModel>();

			foreach (PathTypeDetailsViewModel type in pathTypes)
			{
				var col = new BackingDataPathCollectionViewModel(type);
				col.ConfigurePaths(applyProgress);
				// Dictionary.Add throws if two path types report the same TypeName.
				PathCollections.Add(type.TypeName, col);
			}
		}

		/// <summary>
		/// Clones the Dictionary of PathCollections.
		/// </summary>
		/// <returns>The path collections.</returns>
		public Dictionary<PathTypeName, PathCollectionViewModel> ClonePathCollections(PathCollectionSelectorViewModel pathCollectionSelectorViewModel, ConsoleConfigurationViewModel theConsoleConfigurationViewModel)
		{
			return PathCollections.ToDictionary(nameToken => nameToken.Key, nameToken => new PathCollectionViewModel(nameToken.Value, pathCollectionSelectorViewModel, theConsoleConfigurationViewModel));
		}

		/// <summary>
		/// Clones the list of PathPools.
		/// </summary>
		/// <returns>The path pools.</returns>
		public List<PathPoolViewModel> ClonePathPools()
		{
			return new List<PathPoolViewModel>(pathPools.Select(nameToken => new PathPoolViewModel(nameToken)).ToList());
		}
		
		/// <summary>
		/// Instantiates clones of path collections.
		/// </summary>
		private Dictionary<PathTypeName, PathCollectionViewModel> HideOptionsAndAddCommand(Dictionary<PathTypeName, PathCollectionViewModel> source)
		{
			var collections = new Dictionary<PathTypeName, PathCollectionViewModel>(source.Count);

			foreach (var pair in source)
			{
				collections.Add(pair.Key, new PathCollectionViewModel(pair.Value));
			}

			return collections;
		}

		/// <summary>
		/// Gets a path pool by pool name.
		/// </summary>
		/// <param name="name">The name of the pool.</param>
		/// <returns></returns>
		public BackingDataPathPoolViewModel GetPathPool(PathPoolName name)
		{
			return pathPools.FirstOrDefault(nameToken => nameToken.Name == name);
		}
		
		/// <summary>
		/// Gets a path type by type name.
		/// </summary>
		/// <param name="name">The name of the path type.</param>
		/// <returns></returns>
		public PathTypeDetailsViewModel GetPathTypeByName(PathTypeName name)
		{
			// First throws when no type matches, unlike GetPathPool, which returns null.
			return pathTypes.First(nameToken => nameToken.TypeName == name);
		}

		/// <summary>
		/// Applies updates to the path collections and matric(es).
		/// </summary>
		/// <param name="updatedPathCollectionsByPathTypeName">A collection of update path collections.</param>
		/// <param name="updatedMatrices">The updated matrices to update.</param>
		/// <returns></returns>
		public bool ApplyUpdates(Dictionary<PathTypeName, PathCollectionViewModel> updatedPathCollectionsByPathTypeName, MatricesViewModel updatedMatrices)
		{
			bool commitStatus = false;
			bool pathCollectionsWereChanged = false;

			// Comparisons read from copies of the caller's collections. The caller's own
			// dictionary is used only at the end, to clear pending-change and edit-mode flags.
			var pathCollectionsToApply = HideOptionsAndAddCommand(updatedPathCollectionsByPathTypeName);

			// Every request sent during the apply falls between SignalStart and SignalEnd.
			Singleton<ConsoleConfigManagerClient>.Instance.SignalStart();

			if (Options.Options.IsLiveFamily)
			{
				commitStatus |= Matrices.ApplyMatricesUpdates(updatedMatrices.Matrices);
			}

			var onesToReapplyFlatDueToFormatToAdd = new List<Tuple<PathInstanceViewModel, PathInstanceViewModel>>(); // item1 backing, item2 path collection
			var onesToReapplyFlatDueToFormatToUpdate = new List<Tuple<PathInstanceViewModel, PathInstanceViewModel>>(); // item1 backing, item2 path collection

			Dictionary<PathInstanceViewModel, PathInstanceViewModel> onesToSwitchFormat = new Dictionary<PathInstanceViewModel, PathInstanceViewModel>();

			foreach (var backingDataCollectionPair in PathCollections)
			{
				var backingDataCollection = backingDataCollectionPair.Value;
				var collection = pathCollectionsToApply[backingDataCollectionPair.Key];

				for (int i = 0; i < backingDataCollection.PathsList.Count; i++)
				{
					// ok check numequal
					{
						if (backingDataCollection.PathsList.Count == collection.PathsList.Count)
						{
							// check hasdsp
							if (backingDataCollection.PathsType.IsDspApplicable)
							{
								// if the backing dsp does not match
								if (collection.PathsList[i].HasNoDsp != backingDataCollection.PathsList[i].StorageHasNoDsp.StoredValue)
								{
									// This pass only sends a change to true. A change to false, or
									// any other difference, is sent by the second pass below.
									if (collection.PathsList[i].HasNoDsp != null && (bool)collection.PathsList[i].HasNoDsp)
									{
										// gotta send update
										backingDataCollection.PathsList[i].RequestUpdateHasNoDsp((bool)collection.PathsList[i].HasNoDsp);
										pathCollectionsWereChanged = true;
									}
								}
							}

							// check format
							if (backingDataCollection.PathsType.HasFormat)
							{
								// if the format is wild
								if (collection.NumMap[i + 1] == -1)
								{
									// reset!
									backingDataCollection.PathsList[i].RequestUpdateFormat(FormatId.NoFormatId, (collection.PathsList[i].HasNoDsp != null && (bool)collection.PathsList[i].HasNoDsp));
								}
									// if the backing format does not match the selector
								else if (collection.PathsList[i].Format != null && !Equals(collection.PathsList[i].Format, backingDataCollection.PathsList[i].StorageFormat.StoredValue))
								{
									pathCollectionsWereChanged = true;

									// if the format has at least as many components
									if (collection.PathsList[i].Format.NumComponents >= backingDataCollection.PathsList[i].StorageFormat.StoredValue.NumComponents)
									{
										// reapply flat after set
										onesToReapplyFlatDueToFormatToUpdate.Add(new Tuple<PathInstanceViewModel, PathInstanceViewModel>(backingDataCollection.PathsList[i], collection.PathsList[i]));
									}
									else if (collection.PathsList[i].Format.NumComponents < backingDataCollection.PathsList[i].StorageFormat.StoredValue.NumComponents)
									{
										// reapply flat before set
										onesToReapplyFlatDueToFormatToAdd.Add(new Tuple<PathInstanceViewModel, PathInstanceViewModel>(backingDataCollection.PathsList[i], collection.PathsList[i]));
									}
								}
								else if (collection.PathsList[i].Format != null && collection.PathsList[i].WasRecycled)
								{
									// These are recycled paths whose format equals the stored one.
									// The value is a new instance copied from the edited path, and
									// the second pass reads it in place of the edited path.
									onesToSwitchFormat.Add(backingDataCollection.PathsList[i], new PathInstanceViewModel(collection.PathsList[i]));
								}
							}
							else
							{
								// Types without a format are compared only by their total instance
								// counter. A different count requests that many used paths.
								if (Options.Options.IsLiveFamily) // non live dosent allow adding VCAs
									// the controller will count the users entry and pumpout new paths if nessesary because this particular instance (VCA)does not really have a format
								{
									// this can be bad news..
									PathTypeName pathTypeName = backingDataCollectionPair.Key;
									int backingDataNumUsedPaths = PathCollections[pathTypeName].StatisticsManager.CollectionStatistics.TotalInstancesCounter;
									if (!int.Equals(backingDataNumUsedPaths, pathCollectionsToApply[pathTypeName].StatisticsManager.CollectionStatistics.TotalInstancesCounter))
									{
										pathCollectionsWereChanged = true;
										PathCollections[pathTypeName].StatisticsManager.CollectionStatistics.RequestSetNumberOfPathsUsed(pathCollectionsToApply[pathTypeName].StatisticsManager.CollectionStatistics.TotalInstancesCounter);
									}
								}
							}
						}						
						else
						{
							ProgramSwitch.TraceInformation("The number of paths in the collection ({0}) provided is not equal to the number of paths saved on the server.", backingDataCollection.PathsType.TypeName);
						}
					}
				}
			}

			// these to reapply do it bafore the set updated because its has more components
			foreach (var dosetsToApply in onesToReapplyFlatDueToFormatToAdd)
			{
				// Format changes that reduce component count are sent before those that keep or
				// raise it.
				dosetsToApply.Item1.RequestUpdateFormat(dosetsToApply.Item2.Format, (dosetsToApply.Item2.HasNoDsp != null && (bool)dosetsToApply.Item2.HasNoDsp));
			}

			// these to reapply do it after the set updated because its has less components
			foreach (var dosetsToApply in onesToReapplyFlatDueToFormatToUpdate)
			{
				dosetsToApply.Item1.RequestUpdateFormat(dosetsToApply.Item2.Format, (dosetsToApply.Item2.HasNoDsp != null && (bool)dosetsToApply.Item2.HasNoDsp));
			}

			{
				// we no lOnger reapply! we send the flat value but not the formatid
				foreach (var pair in onesToSwitchFormat)
				{
					// The format is cleared to NoFormatId and then set again. The flag passed is
					// the inverse of HasNoDsp, and null counts as having DSP.
					pair.Key.StorageFormat.SendValueToAssigner(new SetFormatValueEventArgs(FormatId.NoFormatId, pair.Value.HasNoDsp == null || !(bool)pair.Value.HasNoDsp));
					pair.Key.StorageFormat.SendValueToAssigner(new SetFormatValueEventArgs(pair.Value.Format, pair.Value.HasNoDsp == null || !(bool)pair.Value.HasNoDsp));
				}
			}

			foreach (var backingDataCollectionPair in PathCollections)
			{
				var pathCollectionsByPathTypeName = backingDataCollectionPair.Key;
				var backingDataCollection = backingDataCollectionPair.Value;
				var collection = pathCollectionsToApply[pathCollectionsByPathTypeName];

				if (backingDataCollection.PathsList.Count == collection.PathsList.Count)
				{
					for (int i = 0; i < backingDataCollection.PathsList.Count; i++)
					{
						PathInstanceViewModel cachedPidValueEventArgs = collection.PathsList[i];

						PathInstanceViewModel flatValue;
						// A path whose format is being switched resends feed type, name, DSP flag
						// and bus control even when the values match. It uses the copied values,
						// and formatGetsLoadedBefore is passed along with each request.
						bool formatGetsLoadedBefore = onesToSwitchFormat.TryGetValue(backingDataCollection.PathsList[i], out flatValue);
						if (formatGetsLoadedBefore)
						{
							cachedPidValueEventArgs = flatValue;
						}

						// check feedtype
						if (backingDataCollection.PathsType.HasFeedPoint)
						{
							if (cachedPidValueEventArgs.FeedType != backingDataCollection.PathsList[i].StorageFeedType.StoredValue || formatGetsLoadedBefore)
							{
								backingDataCollection.PathsList[i].RequestUpdateFeedType(cachedPidValueEventArgs.FeedType, formatGetsLoadedBefore);
								pathCollectionsWereChanged = true;
							}
						}

						// check name
						if (PathRegularityConfig.HasNameFunction(backingDataCollection.PathsType.Regularity))
						{
							if (cachedPidValueEventArgs.Name != backingDataCollection.PathsList[i].StorageName.StoredValue || formatGetsLoadedBefore)
							{
								backingDataCollection.PathsList[i].RequestUpdateName(cachedPidValueEventArgs.Name, formatGetsLoadedBefore);
								pathCollectionsWereChanged = true;
							}
						}

						// check hasdsp
						if (backingDataCollection.PathsType.IsDspApplicable)
						{
							if (cachedPidValueEventArgs.HasNoDsp != backingDataCollection.PathsList[i].StorageHasNoDsp.StoredValue || formatGetsLoadedBefore)
							{
								if (cachedPidValueEventArgs.HasNoDsp != null)
								{
									backingDataCollection.PathsList[i].RequestUpdateHasNoDsp((bool)cachedPidValueEventArgs.HasNoDsp, formatGetsLoadedBefore);
									pathCollectionsWereChanged = true;
								}
								else
								{
									// When HasNoDsp is null and differs from the stored value, the
									// rest of this path is skipped. That includes the bus control
									// check and clearing HasPendingChanges.
									continue;
								}
							}
						}

						// check metering as routing dest
						if (backingDataCollection.PathsType.BusControlAsRoutingDestEnabled)
						{
							if (cachedPidValueEventArgs.BusControlAsRoutingDestEnabled != backingDataCollection.PathsList[i].StorageBusControlAsRoutingDestEnabled.StoredValue || formatGetsLoadedBefore)
							{
								backingDataCollection.PathsList[i].RequestUpdateBusControlAsRoutingDestEnabled(cachedPidValueEventArgs.BusControlAsRoutingDestEnabled, formatGetsLoadedBefore);
								pathCollectionsWereChanged = true;
							}
						}

						// The flag is cleared on the caller's path, not on the copy that was
						// compared.
						updatedPathCollectionsByPathTypeName[pathCollectionsByPathTypeName].PathsList[i].HasPendingChanges = false;
					}

					// dispose the temp pathCollection
					collection.RemoveNumberingSchemeHandlers();
				}
				else
				{
					ProgramSwitch.TraceInformation("The number of paths in the collection ({0}) provided is not equal to the number of paths saved on the server.", backingDataCollection.PathsType.TypeName);

					// dispose the temp pathCollection
					collection.RemoveNumberingSchemeHandlers();
				}

				// check numbering schemes
				if (!backingDataCollection.NumMap.SequenceEqual(collection.NumMap))
				{
					backingDataCollection.RequestUpdateNumMap(new PathDisplayNumMapValueEventArgs(collection.NumMap));
					commitStatus = true;
				}

				// Edit-mode flags on the caller's collection are cleared for every type, whether
				// or not anything was sent.
				updatedPathCollectionsByPathTypeName[backingDataCollectionPair.Key].ClearEditModeFlags();
			}

			Singleton<ConsoleConfigManagerClient>.Instance.SignalEnd();

			// Returns true when any matrix, path, count or numbering request was sent during this
			// apply.
			return commitStatus || pathCollectionsWereChanged;
		}

		/// <summary>
		/// Loads the view model state changes to and from Assigner.
		/// </summary>
		/// <param name="assignerScope">The assigner scope to load from.</param>
		public void Load(AssignerScope assignerScope)
		{
			foreach (var pathType in pathTypes)
			{
				// Path types and pools load before the statistics special cases below.
				pathType.LoadInScope(assignerScope);
			}

			foreach (var pathPool in pathPools)
			{
				pathPool.LoadInScope(assignerScope);
			}

			// special case for vca
			if (Options.Options.IsLiveFamily)
			{
				var pathCollectionStatistics = PathCollections[PathTypeName.VCA].StatisticsManager.CollectionStatistics;
				if (pathCollectionStatistics != null)
				{
					// ControlName must be set before LoadInScope so statistics bind to the VCA
					// count control.
					pathCollectionStatistics.ControlName = "VcaNumPaths";
				}

				PathCollections[PathTypeName.VCA].StatisticsManager.LoadInScope(assignerScope);
			}

			// special case for osc
			if (Options.Options.SupportsOscControl)
			{
				var pathCollectionStatistics = PathCollections[PathTypeName.Osc].StatisticsManager.CollectionStatistics;
				if (pathCollectionStatistics != null)
				{
					// ControlName must be set before LoadInScope so statistics bind to the Osc
					// count control.
					pathCollectionStatistics.ControlName = "OscNumPaths";
				}

				PathCollections[PathTypeName.Osc].StatisticsManager.LoadInScope(assignerScope);
			}
		}
	}
}
