namespace ViewModel
{
   using System;
   using System.Collections.Generic;
   using System.Diagnostics;
   using System.Linq;

   using PRIRORA.NetworkTypes;
   using PRIRORA.UtilsLib;
   using PRIRORA.ViewModel;
   using PRIRORA.ViewModel.CueAutomation;

   /// <summary>
   /// Filter view for all edits in a StoreRecall view-model
   /// </summary>
   internal class FileSetMenuItemManager
   {
      #region Constants and Fields

      /// <summary>
      /// Sentinel number meaning the whole column for an assigner type rather than one numbered
      /// item. IncreaseConnection routes it to the column edit, and the manual set stores it like
      /// any other number so a column choice survives a toggle-all-rows pass.
      /// </summary>
      public const int wrapperLength = -1;

      #endregion

      #region Fields

      private readonly BitmapConverterMenuItemManager helper;

      private readonly Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, bool> allColumnsToggled =
         new Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, bool>
            {
               { AutomationStoreRecallFilterViewModelBase.FilterType.Store, false },
               { AutomationStoreRecallFilterViewModelBase.FilterType.Recall, false }
            };

      private readonly Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, bool> allRowsToggled =
         new Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, bool>
            {
               { AutomationStoreRecallFilterViewModelBase.FilterType.Store, false },
               { AutomationStoreRecallFilterViewModelBase.FilterType.Recall, false }
            };

      private readonly Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, Dictionary<AssignerRegularity, bool>>
         columnEdits = new Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, Dictionary<AssignerRegularity, bool>>
                          {
                             { AutomationStoreRecallFilterViewModelBase.FilterType.Store, new Dictionary<AssignerRegularity, bool>() },
                             { AutomationStoreRecallFilterViewModelBase.FilterType.Recall, new Dictionary<AssignerRegularity, bool>() }
                          };

      private readonly Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, Dictionary<AssignerRegularity, Dictionary<int, bool>>>
         expandedRowEdits =
            new
               Dictionary
               <AutomationStoreRecallFilterViewModelBase.FilterType, Dictionary<AssignerRegularity, Dictionary<int, bool>>>
               {
                  { AutomationStoreRecallFilterViewModelBase.FilterType.Store, new Dictionary<AssignerRegularity, Dictionary<int, bool>>() },
                  { AutomationStoreRecallFilterViewModelBase.FilterType.Recall, new Dictionary<AssignerRegularity, Dictionary<int, bool>>() }
               };

      private readonly Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, Dictionary<AutoSection, bool>> rowEdits =
         new Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, Dictionary<AutoSection, bool>>
            {
               { AutomationStoreRecallFilterViewModelBase.FilterType.Store, new Dictionary<AutoSection, bool>() },
               { AutomationStoreRecallFilterViewModelBase.FilterType.Recall, new Dictionary<AutoSection, bool>() }
            };

      private readonly Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, List<AutoSection>> manualRowSections =
         new Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, List<AutoSection>>
            {
               { AutomationStoreRecallFilterViewModelBase.FilterType.Store, new List<AutoSection>() },
               { AutomationStoreRecallFilterViewModelBase.FilterType.Recall, new List<AutoSection>() }
            };

      private readonly Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, Dictionary<AssignerRegularity, List<int>>>
         manualSet = new Dictionary<AutomationStoreRecallFilterViewModelBase.FilterType, Dictionary<AssignerRegularity, List<int>>>
                       {
                          { AutomationStoreRecallFilterViewModelBase.FilterType.Store, new Dictionary<AssignerRegularity, List<int>>() },
                          {
                             AutomationStoreRecallFilterViewModelBase.FilterType.Recall,
                             new Dictionary<AssignerRegularity, List<int>>()
                          }
                       };

      private readonly List<AutoSection> toggledSections = new List<AutoSection>();

      private readonly List<int> numbers = new List<int>();

      #endregion

      #region Constructors and Destructors

      public FileSetMenuItemManager(BitmapConverterMenuItemManager helper)
      {
         // The helper supplies the tracing, the current store values and the unchecking of boxes,
         // so this class can be tested without the view.
         this.helper = helper;
      }

      #endregion

      #region Public Methods and Operators

      /// <summary>
      /// Checks for any edits in all sections
      /// </summary>
      /// <param name="filterType">Store or Recall</param>
      /// <returns>True if any edits in any sections</returns>
      public bool OrderActivity(AutomationStoreRecallFilterViewModelBase.FilterType filterType)
      {
         try
         {
            // This is true if any column, section row or numbered item is switched on for this
            // filter type. Keys that exist but hold false do not count.
            return this.columnEdits[filterType].Values.Contains(true)
                   || this.rowEdits[filterType].Values.Contains(true)
                   || this.expandedRowEdits[filterType].Values.Any(edits => edits.Values.Contains(true));
         }
         catch (Exception e)
         {
            // The exception is logged and rethrown, unlike the toggle methods, which swallow it.
            // Callers still see a missing filter type as an exception.
            this.helper.Trace.TraceEvent(TraceEventType.Error, 0, "AnyEdits failed because {0}", e);
            throw;
         }
      }

      /// <summary>
      /// Checks for any column edits in any store and recall section.
      /// </summary>
      /// <param name="filterType">Store or Recall</param>
      /// <returns>True if any column edits</returns>
      public bool ClosePage(AutomationStoreRecallFilterViewModelBase.FilterType filterType)
      {
         try
         {
            return this.columnEdits[filterType].Values.Contains(true) || this.rowEdits[filterType].Values.Contains(true);
         }
         catch (Exception e)
         {
            this.helper.Trace.TraceEvent(
               TraceEventType.Error,
               0,
               "AnyColumnOrRowEdits failed because {0}",
               e);
            throw;
         }
      }

      /// <summary>
      /// Checks for any edits in expanded row sections
      /// </summary>
      /// <param name="filterType">Store or Recall</param>
      /// <returns>True if any edits in any expanded sections</returns>
      public bool ViewDialog(AutomationStoreRecallFilterViewModelBase.FilterType filterType)
      {
         try
         {
            // The null test cannot fail, because the field is readonly and initialised.
            return this.expandedRowEdits != null
                   && this.expandedRowEdits[filterType].Values.Any(edits => edits.Values.Contains(true));
         }
         catch (Exception e)
         {
            this.helper.Trace.TraceEvent(TraceEventType.Error, 0, "AnyExpandedRowEdits failed because {0}", e);
            throw;
         }
      }

      public bool AddXmlFile(AutomationStoreRecallFilterViewModelBase.FilterType filterType, AutoSection section, bool manual = false)
      {
         bool edit;
         Dictionary<AutoSection, bool> sectionEdits = this.rowEdits[filterType];
         if (!sectionEdits.ContainsKey(section))
         {
            sectionEdits.Add(section, false);
         }

         // A hand edit made while all columns are toggled first toggles them back off. The section
         // is then forced on, so the user's click is the one edit left standing instead of being
         // inverted.
         if (manual && this.allColumnsToggled[filterType])
         {
            this.DisableClient(filterType);
            edit = true;
         }
         else
         {
            // With no bulk toggle pending, a click inverts the stored state. A section not seen
            // before starts as false and so becomes true.
            edit = !sectionEdits[section];
         }

         if (manual)
         {
            if (edit)
            {
               if (!this.manualRowSections[filterType].Contains(section))
               {
                  this.manualRowSections[filterType].Add(section);
               }
            }
            else
            {
               if (this.manualRowSections[filterType].Contains(section))
               {
                  this.manualRowSections[filterType].Remove(section);
               }
            }
         }

         // The stored value and the return value are always the same.
         return sectionEdits[section] = edit;
      }

      public bool IncreaseConnection(AutomationStoreRecallFilterViewModelBase.FilterType filterType, AssignerRegularity assignerType, int number, bool manual = false)
      {
         if (number == wrapperLength)
         {
            return this.DetachWindow(filterType, assignerType, manual);
         }

         // Dictionaries are created lazily per assigner type and number, so every key must exist
         // before it is read.
         if (!this.expandedRowEdits[filterType].ContainsKey(assignerType))
         {
            this.expandedRowEdits[filterType].Add(assignerType, new Dictionary<int, bool>());
         }

         if (!this.expandedRowEdits[filterType][assignerType].ContainsKey(number))
         {
            this.expandedRowEdits[filterType][assignerType].Add(number, false);
         }

         bool edit;
         // This mirrors the column case in AddXmlFile. A hand edit while all rows are toggled
         // undoes the bulk toggle first, then forces this number on. NavigateDomain skips numbers
         // already in the manual set, so the order of these steps matters.
         if (manual && this.allRowsToggled[filterType])
         {
            this.NavigateDomain(filterType);
            edit = true;
         }
         else
         {
            edit = !this.expandedRowEdits[filterType][assignerType][number];
         }

         if (manual)
         {
            Dictionary<AssignerRegularity, List<int>> manualNumbers = this.manualSet[filterType];
            // if false then always remove the number from subsection keys
            if (edit)
            {
               if (!manualNumbers.ContainsKey(assignerType))
               {
                  manualNumbers.Add(assignerType, new List<int>());
               }

               if (!manualNumbers[assignerType].Contains(number))
               {
                  manualNumbers[assignerType].Add(number);
               }
            }
            else
            {
               if (manualNumbers.ContainsKey(assignerType) && manualNumbers[assignerType].Contains(number))
               {
                  manualNumbers[assignerType].Remove(number);
               }
            }
         }

         return this.expandedRowEdits[filterType][assignerType][number] = edit;
      }

      /// <summary>
      /// Global section edit
      /// </summary>
      /// <param name="filterType">Store or Recall</param>
      /// <param name="assignerType">Assigner Type</param>
      /// <param name="manual">Global Edit value</param>
      /// <returns>edit value</returns>
      private bool DetachWindow(AutomationStoreRecallFilterViewModelBase.FilterType filterType, AssignerRegularity assignerType, bool manual)
      {
         bool edit;
         Dictionary<AssignerRegularity, bool> assignerEdits = this.columnEdits[filterType];
         if (!assignerEdits.ContainsKey(assignerType))
         {
            assignerEdits.Add(assignerType, false);
         }

         // A column is flipped through the same all-rows toggle as a number, because its sentinel
         // entry (-1) lives in the same manual set and is toggled by NavigateDomain.
         if (manual && this.allRowsToggled[filterType])
         {
            this.NavigateDomain(filterType);
            edit = true;
         }
         else
         {
            edit = !assignerEdits[assignerType];
         }

         if (manual)
         {
            Dictionary<AssignerRegularity, List<int>> manualNumbers = this.manualSet[filterType];
            // if false then always remove the -1 entry from global section key
            if (edit)
            {
               if (!manualNumbers.ContainsKey(assignerType))
               {
                  manualNumbers.Add(assignerType, new List<int>());
               }

               if (!manualNumbers[assignerType].Contains(wrapperLength))
               {
                  manualNumbers[assignerType].Add(wrapperLength);
               }
            }
            else
            {
               if (manualNumbers.ContainsKey(assignerType) && manualNumbers[assignerType].Contains(wrapperLength))
               {
                  manualNumbers[assignerType].Remove(wrapperLength);
               }
            }
         }

         return assignerEdits[assignerType] = edit;
      }

      /// <summary>
      /// Toggle all column edit values
      /// </summary>
      /// <param name="filterType">Store or Recall</param>
      public void DisableClient(AutomationStoreRecallFilterViewModelBase.FilterType filterType)
      {
         try
         {
            this.toggledSections.Clear();
            SceneFilterValueEventArgs sceneFilterValueEventArgs = this.helper.ConnectFormAndPublishAssistant();
            if (sceneFilterValueEventArgs == null)
            {
               return;
            }

            foreach (
               KeyValuePair<AssignerRegularity, Dictionary<AutoSection, Dictionary<int, bool>>> assignerFilterValues in
                  sceneFilterValueEventArgs.Store)
            {
               foreach (KeyValuePair<AutoSection, Dictionary<int, bool>> stateFilterValues in assignerFilterValues.Value)
               {
                  // Sections are flipped once even when they appear under several assigner types.
                  // Sections chosen by hand are left alone, so a toggle-all never clears a manual
                  // choice.
                  if (!this.toggledSections.Contains(stateFilterValues.Key) && !this.manualRowSections[filterType].Contains(stateFilterValues.Key))
                  {
                     this.toggledSections.Add(stateFilterValues.Key);
                     // This passes manual = false so the bulk toggle does not record these
                     // sections as manual and does not call back into DisableClient.
                     this.AddXmlFile(filterType, stateFilterValues.Key);
                  }
               }
            }

            this.helper.UncheckAddinAndPublishAssistant(filterType);
            // The flag is flipped only after the loop and the uncheck call succeed. A null scene
            // returns early and leaves the flag as it was. An exception is traced and swallowed,
            // and the flag stays unchanged.
            this.allColumnsToggled[filterType] = !this.allColumnsToggled[filterType];
         }
         catch (Exception e)
         {
            this.helper.Trace.TraceEvent(TraceEventType.Error, 0, "ToggleAllColumnEdit failed because {0}", e);
         }
      }

      /// <summary>
      /// Clear all column, row and expanded row edits
      /// </summary>
      /// <param name="filterType">Store or Recall</param>
      public void ListPackage(AutomationStoreRecallFilterViewModelBase.FilterType filterType)
      {
         // Clear all column edits
         if (this.columnEdits[filterType].Values.Contains(true))
         {
            Dictionary<AssignerRegularity, bool> assignerEdits = this.columnEdits[filterType];
            // Keys are copied with ToList because setting a value while enumerating Keys would
            // throw. Entries are set to false rather than removed, so EditFile keeps reporting
            // touched assigner types.
            foreach (AssignerRegularity key in assignerEdits.Keys.ToList())
            {
               assignerEdits[key] = false;
            }
         }

         // Clear all row edits
         if (this.rowEdits[filterType].Values.Contains(true))
         {
            Dictionary<AutoSection, bool> sectionEdits = this.rowEdits[filterType];
            foreach (AutoSection key in sectionEdits.Keys.ToList())
            {
               sectionEdits[key] = false;
            }
         }

         // Clear all expanded row edits
         if (this.expandedRowEdits[filterType].Values.Any(edits => edits.Values.Contains(true)))
         {
            Dictionary<AssignerRegularity, Dictionary<int, bool>> numberEdits = this.expandedRowEdits[filterType];
            foreach (AssignerRegularity assignerKey in numberEdits.Keys.ToList())
            {
               foreach (int key in numberEdits[assignerKey].Keys.ToList())
               {
                  numberEdits[assignerKey][key] = false;
               }
            }
         }
      }

      /// <summary>
      /// Toggle all row edit values
      /// </summary>
      /// <param name="filterType">Store or Recall</param>
      public void NavigateDomain(AutomationStoreRecallFilterViewModelBase.FilterType filterType)
      {
         try
         {
            SceneFilterValueEventArgs sceneFilterValueEventArgs = this.helper.ConnectFormAndPublishAssistant();
            if (sceneFilterValueEventArgs == null)
            {
               return;
            }

            foreach (
               KeyValuePair<AssignerRegularity, Dictionary<AutoSection, Dictionary<int, bool>>> assignerFilterValues in
                  sceneFilterValueEventArgs.Store)
            {
               this.IncreaseConnection(filterType, assignerFilterValues.Key, assignerFilterValues.Value);
            }

            this.helper.UncheckAddinAndPublishAssistant(filterType);
            // The same rule applies as in DisableClient: the flag only changes when every number
            // was toggled and the boxes were unchecked.
            this.allRowsToggled[filterType] = !this.allRowsToggled[filterType];
         }
         catch (Exception e)
         {
            this.helper.Trace.TraceEvent(TraceEventType.Error, 0, "ToggleAllRowsEdit failed because {0}", e);
         }
      }

      /// <summary>
      /// Update current manual set in a specified assigner type
      /// </summary>
      /// <param name="assignerType">Store Value</param>
      public void AddAspect(AssignerRegularity assignerType)
      {
         try
         {
            SceneFilterValueEventArgs sceneFilterValueEventArgs = this.helper.ConnectFormAndPublishAssistant();
            if (sceneFilterValueEventArgs == null)
            {
               return;
            }

            // The numbers list is shared scratch space with the private IncreaseConnection
            // overload. It is cleared here and must not be used across calls.
            this.numbers.Clear();
            foreach (
               KeyValuePair<AssignerRegularity, Dictionary<AutoSection, Dictionary<int, bool>>> assignerFilterValues in
                  sceneFilterValueEventArgs.Store.Where(n => assignerType == n.Key))
            {
               foreach (
                  KeyValuePair<AutoSection, Dictionary<int, bool>> stateFilterValues in assignerFilterValues.Value)
               {
                  foreach (KeyValuePair<int, bool> filterValue in stateFilterValues.Value)
                  {
                     // Only numbers with a display number (one other than -1) count as still
                     // valid. The column sentinel -1 is normally absent from the store values, so
                     // the pruning below keeps a hand-chosen column entry separately.
                     if (PathNumMapViewModel.Instance.GetDisplayNumber(assignerFilterValues.Key, filterValue.Key) != -1)
                     {
                        if (!this.numbers.Contains(filterValue.Key))
                        {
                           this.numbers.Add(filterValue.Key);
                        }
                     }
                  }
               }

               // Only the first matching entry for the assigner type is read.
               break;
            }

            // Both Store and Recall are pruned against the same valid list, since the numbers come
            // only from the store values.
            this.BatchBuildPackage(AutomationStoreRecallFilterViewModelBase.FilterType.Store, assignerType, this.numbers);
            this.BatchBuildPackage(AutomationStoreRecallFilterViewModelBase.FilterType.Recall, assignerType, this.numbers);
         }
         catch (Exception e)
         {
            this.helper.Trace.TraceEvent(TraceEventType.Error, 0, "UpdateManualSetRowEdits failed because {0}", e);
         }
      }

      /// <summary>
      /// Remove items from current manual set
      /// </summary>
      /// <param name="filterType">Store or Recall</param>
      /// <param name="assignerType">Assigner type (Routing, UI etc...)</param>
      /// <param name="validNumbers">List of valid numbers</param>
      private void BatchBuildPackage(
         AutomationStoreRecallFilterViewModelBase.FilterType filterType,
         AssignerRegularity assignerType,
         ICollection<int> validNumbers)
      {
         if (!this.manualSet[filterType].ContainsKey(assignerType))
         {
            return;
         }

         // The list is copied with ToArray so that removing entries does not invalidate the
         // enumeration.
         foreach (int number in this.manualSet[filterType][assignerType].ToArray())
         {
            if (number != wrapperLength && !validNumbers.Contains(number))
            {
               this.manualSet[filterType][assignerType].Remove(number);
            }
         }
      }

      /// <summary>
      /// Sets global and edit values in specified store state pair
      /// </summary>
      /// <param name="filterType">Store or Recall</param>
      /// <param name="assignerType">Assigner type</param>
      /// <param name="values">Global and value dictionary</param>
      private void IncreaseConnection(AutomationStoreRecallFilterViewModelBase.FilterType filterType, AssignerRegularity assignerType, Dictionary<AutoSection, Dictionary<int, bool>> values)
      {
         // The column entry (-1) is flipped before the individual numbers, unless it was chosen by
         // hand. Entries in the manual set are skipped, so toggling all rows never reverses a
         // choice the user made directly.
         if (!this.AttachResource(filterType, assignerType, -1))
         {
            // This passes manual = false so that the automatic toggle neither touches the manual
            // set nor recurses back into NavigateDomain.
            this.IncreaseConnection(filterType, assignerType, -1, false);
         }

         this.numbers.Clear();
         // Numbers repeated across several sections are toggled only once. Without the distinct
         // check a number seen in two sections would flip twice and end up unchanged. The query is
         // materialised with ToArray because the numbers list is cleared and filled while it runs.
         foreach (int number in values.SelectMany(n => n.Value.Keys).Distinct().Where(
            n => !this.numbers.Contains(n)).Where(n => !this.AttachResource(filterType, assignerType, n)).ToArray())
         {
            this.numbers.Add(number);
            this.IncreaseConnection(filterType, assignerType, number, false);
         }
      }

      /// <summary>
      /// Checks whether a specified script is in project manual set.
      /// </summary>
      /// <param name="filterType">Store or Recall</param>
      /// <param name="assignerType">Assigner type</param>
      /// <param name="number">Script value</param>
      /// <returns>True if script is in a project manual set, False otherwise.</returns>
      private bool AttachResource(AutomationStoreRecallFilterViewModelBase.FilterType filterType, AssignerRegularity assignerType, int number)
      {
         return this.manualSet[filterType].ContainsKey(assignerType) && this.manualSet[filterType][assignerType].Contains(number);
      }

      /// <summary>
      /// Checks for edit in a store state and column index
      /// </summary>
      /// <param name="filterType">Store or Recall</param>
      /// <param name="assignerType">Assigner Type</param>
      /// <param name="section">Global Section</param>
      /// <returns>True if in edit mode</returns>
      public bool GenerateSymbol(AutomationStoreRecallFilterViewModelBase.FilterType filterType, AssignerRegularity assignerType, AutoSection section)
      {
         // A cell counts as edited when either its column or its section row is on.
         return this.columnEdits[filterType].TryGetValueOrDefault(assignerType, false) || this.rowEdits[filterType].TryGetValueOrDefault(section, false);
      }

      /// <summary>
      /// Checks for specified edit mode in specific store state values
      /// </summary>
      /// <param name="filterType">Store or Recall</param>
      /// <param name="assignerType">Assigner Type</param>
      /// <returns>True if in edit mode</returns>
      public bool EditFile(AutomationStoreRecallFilterViewModelBase.FilterType filterType, AssignerRegularity assignerType)
      {
         // This is true once any number for the assigner type has been touched, even if all of
         // them are now false.
         return this.expandedRowEdits[filterType].ContainsKey(assignerType);
      }

      /// <summary>
      /// Checks for edit in a store state edit mode
      /// </summary>
      /// <param name="filterType">Store or Recall</param>
      /// <param name="assignerType">Assigner Type</param>
      /// <param name="number">Selected value</param>
      /// <returns>True if in edit mode</returns>
      public bool QuotePartition(AutomationStoreRecallFilterViewModelBase.FilterType filterType, AssignerRegularity assignerType, int number)
      {
         return this.expandedRowEdits[filterType].ContainsKey(assignerType) && this.expandedRowEdits[filterType][assignerType].TryGetValueOrDefault(number, false);
      }

      /// <summary>
      /// Checks for a specific global edit mode disabled or enabled
      /// </summary>
      /// <param name="filterType">Store or Recall</param>
      /// <param name="section">Section</param>
      /// <returns>True if in edit mode</returns>
      public bool UncheckComponent(AutomationStoreRecallFilterViewModelBase.FilterType filterType, AutoSection section)
      {
         return this.rowEdits[filterType].TryGetValueOrDefault(section, false);
      }

      /// <summary>
      /// Checks for a specific column edit mode disabled or enabled
      /// </summary>
      /// <param name="filterType">Store or Recall</param>
      /// <param name="assignerType">Assigner Type</param>
      /// <returns>True if in edit mode</returns>
      public bool UnregisterPane(AutomationStoreRecallFilterViewModelBase.FilterType filterType, AssignerRegularity assignerType)
      {
         return this.columnEdits[filterType].TryGetValueOrDefault(assignerType, false);
      }
      #endregion

      /// <summary>
      /// Utility Interface required to allow unit testing
      /// </summary>
      public interface BitmapConverterMenuItemManager
      {
         /// <summary>
         /// Gets Trace
         /// </summary>
         PRIRORA.Severity.SeverityTraceSource Trace { get; }


         /// <summary>
         /// Gets Selected Store bank and Section column values
         /// </summary>
         /// <returns>Store bank and section column values</returns>
         SceneFilterValueEventArgs ConnectFormAndPublishAssistant();

         /// <summary>
         /// Unchecks all of the currently checked boxes
         /// </summary>
         /// <param name="filterType">Store Value</param>
         /// <returns>true if success</returns>
         bool UncheckAddinAndPublishAssistant(AutomationStoreRecallFilterViewModelBase.FilterType filterType);
      }
   }
}
