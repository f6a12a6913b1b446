/*
 * Tracks, separately for Store and Recall filter types, which sections, devices and device
 * instances are in edit mode, plus filter lists that record the items a user toggled directly. A
 * single toggle flips one flag. When the matching global "all columns" or "all rows" flag is set,
 * a user toggle first runs the bulk toggle (PublishDialog or ShowTemplate), which flips every item
 * not in the filter and then inverts the global flag. The bulk toggles and PublishContext read the
 * current grid from the callback's EditDiskAndClonePane, and the bulk toggles call
 * ReplaceBuilderAndClonePane when they finish. Instance number -1 stands for a whole device:
 * CloneWindow routes it to the device-level flags, and it sits in a device's filter list next to
 * real instance numbers. rootWindow is a scratch list shared by PublishContext and the per-device
 * bulk toggle, and each use clears it first.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using PRIRORA.ViewModel;
using PRIRORA.ViewModel.CueAutomation;

namespace ViewModel
{
    /// <summary>
    /// Every dictionary below is keyed first by FilterType and seeded with only Store and Recall,
    /// so passing any other FilterType value makes the indexers throw KeyNotFoundException.
    /// </summary>
    internal class DeploymentConverterActivityService
    {
        /// <summary>
        /// Supplies what this service needs from its host: a trace sink for error logging, the
        /// current grid data, and a notification raised after a bulk toggle.
        /// </summary>
        public interface NodeScopeActivityService
        {
            PRIRORA.Severity.SeverityTraceSource Trace { get; }
            /// <summary>
            /// Returns the grid whose Store maps each device to its sections and each section to
            /// instance numbers; a null result makes each method that reads it return early without
            /// changing state.
            /// </summary>
            SceneFilterValueEventArgs EditDiskAndClonePane();
            /// <summary>
            /// Called after a bulk toggle has changed flags and before the matching global flag is
            /// inverted; its bool result is ignored here.
            /// </summary>
            bool ReplaceBuilderAndClonePane(AutomationStoreRecallFilterViewModelBase.FilterType categoryHeader);

        }

        /// <summary>
        /// Sentinel instance number meaning the whole device rather than one instance; CloneWindow
        /// sends it to the device-level flags, and PublishContext keeps it in every pruned filter
        /// list.
        /// </summary>
        public const int categoryHeader = -1;

        /// <summary>
        /// Host callback, set once in the constructor and used for grid data, notification and
        /// tracing.
        /// </summary>
        private readonly NodeScopeActivityService timerCollection;
        // all columns edit toggle
        private readonly Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, bool> containerInstance = new Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, bool> { { AutomationStoreRecallFilterViewModelBase.FilterType.Store, false }, { AutomationStoreRecallFilterViewModelBase.FilterType.Recall, false } };
        // all rows edit toggle
        private readonly Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, bool> logCount = new Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, bool> { { AutomationStoreRecallFilterViewModelBase.FilterType.Store, false }, { AutomationStoreRecallFilterViewModelBase.FilterType.Recall, false } };
        // per emulator edit
        private readonly Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, Dictionary<AssignerRegularity, bool>> versionAvailable = new Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, Dictionary<AssignerRegularity, bool>> { { AutomationStoreRecallFilterViewModelBase.FilterType.Store, new Dictionary<AssignerRegularity, bool>() }, { AutomationStoreRecallFilterViewModelBase.FilterType.Recall, new Dictionary<AssignerRegularity, bool>() } };
        // per emulator, instance edit
        private readonly Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, Dictionary<AssignerRegularity, Dictionary<int, bool>>> managerList = new Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, Dictionary<AssignerRegularity, Dictionary<int, bool>>> { { AutomationStoreRecallFilterViewModelBase.FilterType.Store, new Dictionary<AssignerRegularity, Dictionary<int, bool>>() }, { AutomationStoreRecallFilterViewModelBase.FilterType.Recall, new Dictionary<AssignerRegularity, Dictionary<int, bool>>() } };
        // per section edit
        private readonly Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, Dictionary<AutoSection, bool>> dataInitialized = new Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, Dictionary<AutoSection, bool>> { { AutomationStoreRecallFilterViewModelBase.FilterType.Store, new Dictionary<AutoSection, bool>() }, { AutomationStoreRecallFilterViewModelBase.FilterType.Recall, new Dictionary<AutoSection, bool>() } };
        // section filter
        private readonly Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, List<AutoSection>> currentFilter = new Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, List<AutoSection>> { { AutomationStoreRecallFilterViewModelBase.FilterType.Store, new List<AutoSection>() }, { AutomationStoreRecallFilterViewModelBase.FilterType.Recall, new List<AutoSection>() } };
        // per emulator, instance filter
        private readonly Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, Dictionary<AssignerRegularity, List<int>>> optionsInstance = new Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, Dictionary<AssignerRegularity, List<int>>> { { AutomationStoreRecallFilterViewModelBase.FilterType.Store, new Dictionary<AssignerRegularity, List<int>>() }, { AutomationStoreRecallFilterViewModelBase.FilterType.Recall, new Dictionary<AssignerRegularity, List<int>>() } };
        // temp sections
        private readonly List<AutoSection> propStoreCollection = new List<AutoSection>();
        // list of all instances
        private readonly List<int> rootWindow = new List<int>();

        public DeploymentConverterActivityService(NodeScopeActivityService categoryHeader)
        {
            timerCollection = categoryHeader;
        }

        #region Is Editing

        /// <summary>
        /// Reports whether any device, section or instance flag of the filter type is true; the two
        /// global toggle flags are not consulted, so a set global flag on its own gives false.
        /// </summary>
        public bool FormatXmlFile(AutomationStoreRecallFilterViewModelBase.FilterType categoryHeader)
        {
            try
            {
                return versionAvailable[categoryHeader].Values.Contains(true) || dataInitialized[categoryHeader].Values.Contains(true)
                   || managerList[categoryHeader].Values.Any(instances => instances.Values.Contains(true));
            }
            catch (Exception e)
            {
                timerCollection.Trace.TraceEvent(TraceEventType.Error, 0, "AnyEdits failed because {0}", e);
                // Rethrown after tracing, unlike the bulk toggles below, which only trace.
                throw;
            }
        }

        #endregion

        #region Row/Col Edit Mode Utils

        /// <summary>
        /// Toggles one section's edit flag and returns the new value. With a user edit (logCount
        /// true) while all-columns is set, it first runs PublishDialog, which flips every
        /// unfiltered section and inverts the global flag, and then forces this section to true;
        /// otherwise it simply inverts the flag. Only user edits touch currentFilter, so the bulk
        /// pass, which calls with logCount false, never changes the filter.
        /// </summary>
        public bool BuildBitmap(AutomationStoreRecallFilterViewModelBase.FilterType categoryHeader, AutoSection containerInstance, bool logCount = false)
        {
            // A section seen for the first time starts as not editing, so its first plain toggle
            // yields true.
            var instance = dataInitialized[categoryHeader];
            // if this is the first time we are adding the column, set to false
            if (!instance.ContainsKey(containerInstance)) { instance.Add(containerInstance, false); }

            bool result;

            // if a global toggle has been issued
            if (logCount && this.containerInstance[categoryHeader])
            {
                // go ahead and update the relevant list
                PublishDialog(categoryHeader);
                result = true; // true means inEditMode
            }
            else
            {
                // otherwise, this is an individual column toggle that wasnt set globally
                result = !instance[containerInstance];
            }

            // if the parameter was set, we need to update filters too as this is a user edit
            if (logCount)
            {
                // The filter mirrors the new state: a section is listed while a user has it on and
                // dropped when turned off, and the Contains checks make each step a no-op when
                // already in that state.
                if (result)
                {
                    // adding to the filter, prevent duplicates
                    if (!currentFilter[categoryHeader].Contains(containerInstance)) { currentFilter[categoryHeader].Add(containerInstance); }
                }
                else
                {
                    // otherwise, removing so check if exists
                    if (currentFilter[categoryHeader].Contains(containerInstance)) { currentFilter[categoryHeader].Remove(containerInstance); }
                }
            }

            // toggle it and return that result
            return instance[containerInstance] = result;
        }

        /// <summary>
        /// Toggles one instance of a device, or the whole device when logCount is -1, and returns
        /// the new flag; versionAvailable true marks a user edit. Mirrors BuildBitmap, but uses the
        /// all-rows flag, ShowTemplate and the per-device instance lists in optionsInstance.
        /// </summary>
        public bool CloneWindow(AutomationStoreRecallFilterViewModelBase.FilterType categoryHeader, AssignerRegularity containerInstance, int logCount, bool versionAvailable = false)
        {
            if (logCount == DeploymentConverterActivityService.categoryHeader)
            {
                return FreeMenu(categoryHeader, containerInstance, versionAvailable);
            }
            else
            {
                // The device map and the instance entry (starting false) are created on demand, so
                // the first toggle of a new instance yields true.
                if (!managerList[categoryHeader].ContainsKey(containerInstance)) { managerList[categoryHeader].Add(containerInstance, new Dictionary<int, bool>()); }
                if (!managerList[categoryHeader][containerInstance].ContainsKey(logCount)) { managerList[categoryHeader][containerInstance].Add(logCount, false); }

                bool result;
                // On a user edit while all-rows is set, ShowTemplate flips every unfiltered device
                // and instance and inverts that global flag, and this instance is then forced on.
                if (versionAvailable && this.logCount[categoryHeader])
                {
                    ShowTemplate(categoryHeader);
                    result = true; // inEditMode
                }
                else
                {
                    result = !managerList[categoryHeader][containerInstance][logCount];
                }

                if (versionAvailable)
                {
                    var options = optionsInstance[categoryHeader];
                    if (result)
                    {
                        // add it if it doesnt exist yet
                        if (!options.ContainsKey(containerInstance)) { options.Add(containerInstance, new List<int>()); }
                        // The instance number is recorded in the device's filter list at most
                        // once.
                        if (!options[containerInstance].Contains(logCount)) { options[containerInstance].Add(logCount); }
                    }
                    else
                    {
                        // On turn-off the number is removed if present; the device's list itself
                        // is kept, even when it becomes empty.
                        if (options.ContainsKey(containerInstance) && options[containerInstance].Contains(logCount)) { options[containerInstance].Remove(logCount); }
                    }
                }
                return managerList[categoryHeader][containerInstance][logCount] = result;
            }
        }

        /// <summary>
        /// Device-level counterpart of the instance toggle, called only from CloneWindow with
        /// instance -1; the device's filter entry is the -1 sentinel in its instance list, not a
        /// separate collection.
        /// </summary>
        private bool FreeMenu(AutomationStoreRecallFilterViewModelBase.FilterType categoryHeader, AssignerRegularity containerInstance, bool logCount)
        {
            var instance = versionAvailable[categoryHeader];
            // An unseen device starts as not editing.
            if (!instance.ContainsKey(containerInstance)) { instance.Add(containerInstance, false); }

            bool result;
            // if a global toggle has been issued
            if (logCount && this.logCount[categoryHeader])
            {
                // update all
                ShowTemplate(categoryHeader);
                result = true; // true means inEditMode
            }
            else
            {
                // otherwise, this is an individual instance toggle that wasnt set globally
                result = !instance[containerInstance];
            }

            if (logCount)
            {
                var options = optionsInstance[categoryHeader];
                if (result)
                {
                    // add it if it doesnt exist yet
                    if (!options.ContainsKey(containerInstance)) { options.Add(containerInstance, new List<int>()); }
                    // Example: a user enables device D with no prior filter; D gets a new list
                    // holding -1, which makes ExitTreeNode(type, D, -1) true, so the bulk row
                    // toggle then skips D's device flag.
                    if (!options[containerInstance].Contains(DeploymentConverterActivityService.categoryHeader)) { options[containerInstance].Add(DeploymentConverterActivityService.categoryHeader); }
                }
                else
                {
                    if (options.ContainsKey(containerInstance) && options[containerInstance].Contains(DeploymentConverterActivityService.categoryHeader)) { options[containerInstance].Remove(DeploymentConverterActivityService.categoryHeader); }
                }
            }
            return instance[containerInstance] = result;
        }

        /// <summary>
        ///     toggle edit mode of all columns that are not in the filter
        /// </summary>
        public void PublishDialog(AutomationStoreRecallFilterViewModelBase.FilterType categoryHeader)
        {
            try
            {
                // Collects the sections already handled in this pass, so a section that appears
                // under several devices is toggled only once.
                propStoreCollection.Clear();
                var datasource = timerCollection.EditDiskAndClonePane();
                // Without grid data nothing is toggled, and the all-columns flag keeps its value.
                if (datasource == null) return;

                foreach (KeyValuePair<AssignerRegularity, Dictionary<AutoSection, Dictionary<int, bool>>> deviceSubscription in datasource.Store)
                {
                    foreach (KeyValuePair<AutoSection, Dictionary<int, bool>> autoSection in deviceSubscription.Value)
                    {
                        // Sections in the user's filter are skipped, so columns a user chose keep
                        // their state through the bulk toggle.
                        if (!propStoreCollection.Contains(autoSection.Key) && !currentFilter[categoryHeader].Contains(autoSection.Key))
                        {
                            propStoreCollection.Add(autoSection.Key);
                            // Called with the user-edit flag off, so this is a plain inversion
                            // that cannot recurse into PublishDialog or alter the filter.
                            BuildBitmap(categoryHeader, autoSection.Key);
                        }
                    }
                }

                timerCollection.ReplaceBuilderAndClonePane(categoryHeader);
                // Inverted only after the host is notified; an exception earlier is traced by the
                // catch below without rethrowing, leaving any sections already toggled as they are
                // and this flag unchanged.
                containerInstance[categoryHeader] = !containerInstance[categoryHeader];
            }
            catch (Exception e)
            {
                timerCollection.Trace.TraceEvent(TraceEventType.Error, 0, "ToggleAllColumnEdit failed because {0}", e);
            }
        }

        /// <summary>
        /// Row-wise bulk toggle: for each device in the grid it flips the device flag and each
        /// instance not in that device's filter list, then notifies the host and inverts the
        /// all-rows flag. Like PublishDialog, it traces exceptions without rethrowing them.
        /// </summary>
        public void ShowTemplate(AutomationStoreRecallFilterViewModelBase.FilterType categoryHeader)
        {
            try
            {
                var datasource = timerCollection.EditDiskAndClonePane();
                if (datasource == null) return;

                foreach (KeyValuePair<AssignerRegularity, Dictionary<AutoSection, Dictionary<int, bool>>> deviceSubscription in datasource.Store)
                {
                    // Resolves to the private overload that takes the device's section map, not
                    // the public instance toggle.
                    CloneWindow(categoryHeader, deviceSubscription.Key, deviceSubscription.Value);
                }

                timerCollection.ReplaceBuilderAndClonePane(categoryHeader);
                logCount[categoryHeader] = !logCount[categoryHeader];
            }
            catch (Exception n)
            {
                timerCollection.Trace.TraceEvent(TraceEventType.Error, 0, "ToggleAllRowsEdit failed because {0}", n);
            }
        }

        #endregion

        /// <summary>
        /// Prunes the Store and Recall instance filter lists of one device down to the instances
        /// present in the grid that PathNumMapViewModel gives a display number other than -1.
        /// Example: a list [-1, 3, 7] where only instance 3 is still displayed becomes [-1, 3]. If
        /// the device is absent from the grid, only -1 survives; if the grid is null, nothing is
        /// pruned.
        /// </summary>
        public void PublishContext(AssignerRegularity categoryHeader)
        {
            try
            {
                var datasource = timerCollection.EditDiskAndClonePane();
                if (datasource == null) return;

                // rootWindow is reused as the set of live instance numbers, and the Contains check
                // keeps it free of duplicates across sections.
                rootWindow.Clear();
                foreach (var spec in datasource.Store.Where(device => device.Key == categoryHeader))
                {
                    foreach (var general in spec.Value.SelectMany(@as => @as.Value))
                    {
                        if (PathNumMapViewModel.Instance.GetDisplayNumber(spec.Key, general.Key) != -1 && !rootWindow.Contains(general.Key)) rootWindow.Add(general.Key);
                    }
                    // The loop stops after the first entry that matches the device.
                    break;
                }

                // Both Store and Recall filters are pruned against the same live instance list.
                // The -1 whole-device entry is added to that list, so a pruned device keeps its
                // whole-device filter entry.
                rootWindow.Add(DeploymentConverterActivityService.categoryHeader);
                QuoteView(AutomationStoreRecallFilterViewModelBase.FilterType.Store, categoryHeader, rootWindow);
                QuoteView(AutomationStoreRecallFilterViewModelBase.FilterType.Recall, categoryHeader, rootWindow);
            }
            catch (Exception e)
            {
                timerCollection.Trace.TraceEvent(TraceEventType.Error, 0, "UpdateManualSetRowEdits failed because {0}", e);
            }
        }

        /// <summary>
        /// Removes from a device's filter list every number not in the given collection; a device
        /// with no list is left alone.
        /// </summary>
        private void QuoteView(AutomationStoreRecallFilterViewModelBase.FilterType categoryHeader, AssignerRegularity containerInstance, ICollection<int> logCount)
        {
            if (!optionsInstance[categoryHeader].ContainsKey(containerInstance))
                return;

            // Iterates over a copy because entries are removed from the list inside the loop.
            foreach (var option in optionsInstance[categoryHeader][containerInstance].ToArray())
            {
                if (!logCount.Contains(option))
                    optionsInstance[categoryHeader][containerInstance].Remove(option);
            }
        }

        /// <summary>
        /// Per-device step of ShowTemplate: flips the device-level flag unless -1 is in the
        /// device's filter list, then flips each distinct instance number found under the device's
        /// sections unless that number is in the list. All of these toggles are plain (non-user),
        /// so they neither recurse into ShowTemplate nor change the filter.
        /// </summary>
        private void CloneWindow(AutomationStoreRecallFilterViewModelBase.FilterType categoryHeader, AssignerRegularity containerInstance, Dictionary<AutoSection, Dictionary<int, bool>> logCount)
        {
            if (!ExitTreeNode(categoryHeader, containerInstance, DeploymentConverterActivityService.categoryHeader)) { CloneWindow(categoryHeader, containerInstance, DeploymentConverterActivityService.categoryHeader, false); } // if it doesnt have the all instances edit enabled...
            rootWindow.Clear();
            // SelectMany runs each section's filter only when it reaches that section, after
            // earlier instances were added to rootWindow, so an instance shared by two sections is
            // toggled once. Example: sections {1,2} and {2,5} with filter [5] toggle only
            // instances 1 and 2.
            foreach (var instance in logCount.SelectMany(section => section.Value.Keys.Where(number => !rootWindow.Contains(number)).Where(number => !ExitTreeNode(categoryHeader, containerInstance, number)).ToArray()))
            {
                rootWindow.Add(instance);
                CloneWindow(categoryHeader, containerInstance, instance, false);
            }
        }

        /// <summary>
        /// True when the number, or -1 for the whole device, is in the device's filter list,
        /// meaning a user edit turned it on and it has not since been turned off or pruned.
        /// </summary>
        private bool ExitTreeNode(AutomationStoreRecallFilterViewModelBase.FilterType categoryHeader, AssignerRegularity containerInstance, int logCount)
        {
            return optionsInstance[categoryHeader].ContainsKey(containerInstance) && optionsInstance[categoryHeader][containerInstance].Contains(logCount);
        }

        #region Exposed Getters

        public bool UnregisterReference(AutomationStoreRecallFilterViewModelBase.FilterType categoryHeader, AssignerRegularity containerInstance, AutoSection logCount)
        {
            // True if either the whole device or the section is in edit mode for the filter type,
            // with false passed as the fallback for a missing key.
            return versionAvailable[categoryHeader].TryGetValueOrDefault(containerInstance, false) || dataInitialized[categoryHeader].TryGetValueOrDefault(logCount, false);
        }

        public bool UpdateEmulator(AutomationStoreRecallFilterViewModelBase.FilterType categoryHeader, AssignerRegularity containerInstance)
        {
            // Reports whether any instance of the device has been toggled for this filter type,
            // whatever its flag values are now; instance maps are never removed from managerList
            // here.
            return managerList[categoryHeader].ContainsKey(containerInstance);
        }

        public bool ChangeDomain(AutomationStoreRecallFilterViewModelBase.FilterType categoryHeader, AssignerRegularity containerInstance, int logCount)
        {
            // Instance-level flag; the ContainsKey guard avoids indexing a device that has no
            // instance map yet.
            return managerList[categoryHeader].ContainsKey(containerInstance) && managerList[categoryHeader][containerInstance].TryGetValueOrDefault(logCount, false);
        }

        public bool RemoveAspect(AutomationStoreRecallFilterViewModelBase.FilterType categoryHeader, AutoSection containerInstance)
        {
            // Section-level flag only; device flags are not consulted.
            return dataInitialized[categoryHeader].TryGetValueOrDefault(containerInstance, false);
        }

        public bool ConnectCondition(AutomationStoreRecallFilterViewModelBase.FilterType categoryHeader, AssignerRegularity containerInstance)
        {
            // Device-level flag, which is set through instance -1.
            return versionAvailable[categoryHeader].TryGetValueOrDefault(containerInstance, false);
        }

        #endregion
    }
}
