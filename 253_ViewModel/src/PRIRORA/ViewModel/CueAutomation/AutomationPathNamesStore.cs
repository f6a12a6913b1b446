/*
 * Keeps a display name, called a path name here, for each control name built from a regularity and
 * a regular number, so callers can look a name up by control name. Regularities that
 * PathLabelsMonitor labels get entries that read the live label on each call. All others get
 * entries holding a stored string, seeded with a default. For racks and rack slots that string is
 * rewritten when their assigner controls report new names or contents. Init must run once to
 * create Instance; AddRegularities then fills the table, once per regularity, and PathNameChanged
 * tells listeners when a name may have changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using PRIRORA.NetworkTypes;
using PRIRORA.AssignerLib;
using PRIRORA.UtilsLib;
using PRIRORA.Severity;
using PRIRORA.RalneRen.Platform.ConsoleHardwareConfiguration;
using PRIRORA.DisplayUtils;
using PRIRORA.CmdInterp;



namespace PRIRORA.ViewModel.CueAutomation
{
    public class AutomationPathNamesStore
    {
        /// <summary>
        /// One table entry: CheckComponent yields the current name and CleanAspect replaces it,
        /// where the kind of entry allows that.
        /// </summary>
        private abstract class FormContextViewOptions
        {
            public abstract string CheckComponent();

            public abstract void CleanAspect(string nameToken);
        }



        private class PageStreamViewOptions : FormContextViewOptions
        {
            /// <summary>
            /// Names the regularity and regular whose label PathLabelsMonitor holds; set once when
            /// UpdateStub makes the entry.
            /// </summary>
            public RegularAndRegularity nameToken;

            public override string CheckComponent()
            {
                // The label is fetched on every call, so a label change shows at once without this
                // entry being updated.
                return PathLabelsMonitor.GetPathLabel (nameToken.Regularity, nameToken.Regular);
            }

            public override void CleanAspect(string nameToken)
            {
                // In the shown code ReplacePage is reached only for rack and rack slot names made
                // by InsertEmulator, and those entries are never of this kind.
                throw new NotImplementedException("This path label type cannot have its name set.");
            }
        }



        /// <summary>
        /// Entry for a regularity the monitor does not label; its name is whatever CleanAspect last
        /// stored, and null before the first call.
        /// </summary>
        private class ProcessTableViewOptions : FormContextViewOptions
        {
            private string reasonCount;

            public override string CheckComponent()
            {
                return reasonCount;
            }

            public override void CleanAspect(string nameToken)
            {
                reasonCount = nameToken;
            }
        }

        /// <summary>
        /// Raised for a rack object, by regularity and regular, after its slot names are
        /// recomposed, and forwarded from PathLabelsMonitor for labelled regularities that have
        /// been added.
        /// </summary>
        public event EventHandler<PathSpecifierEventArgs> PathNameChanged;

        /// <summary>
        /// Null until Init runs.
        /// </summary>
        public static AutomationPathNamesStore Instance {
            get
            {
                return parentData;
            }
            private set
            {
                parentData = value;
            }
        }

        /// <summary>
        /// The labelled set must be built before monitoring starts and before InsertControl is
        /// subscribed, since both read it.
        /// </summary>
        private AutomationPathNamesStore()
        {
            syncObjectLength = global::ViewModel.AutomationDataTableHelper.LabelledRegularities.ToHashSet();
            
            PathLabelsMonitor.MonitorRegularities(syncObjectLength);

            PathLabelsMonitor.PathLabelChanged += InsertControl;

            // Registers the console "Show" command that dumps the table.
            FormatStream();
        }

        /// <summary>
        /// Each regularity is handled once however often it is passed in; skipping repeats also
        /// keeps the Add calls in UpdateStub and InsertEmulator from meeting a name already
        /// present.
        /// </summary>
        public void AddRegularities(IEnumerable<AssignerRegularity> regularities)
        {
            lock (reasonCount)
            {
                foreach (var regularity in regularities)
                {
                    if (!activeKeywords.Contains(regularity))
                    {
                        activeKeywords.Add(regularity);

                        // Labelled regularities get live entries, all others stored ones.
                        if (syncObjectLength.Contains(regularity))
                        {
                            UpdateStub(regularity);
                        }
                        else
                        {
                            InsertEmulator(regularity);
                        }
                    }
                }
            }
        }

        public static void Init()
        {
            // A second call trips the assert and, if that returns, leaves the first instance in
            // place.
            PriroraAssert.Assert(Instance == null);
            
            if (Instance == null)
            {
                Instance = new AutomationPathNamesStore();
            }
        }

        /// <summary>
        /// Joins the regularity's string form and the number with no separator; these strings key
        /// every table here, and a slot's content control uses the same name plus "Content".
        /// </summary>
        public static string MakeControlName(AssignerRegularity regularity, int regular)
        {
            return string.Format("{0}{1}", regularity, regular);
        }

        /// <summary>
        /// The lock is re-entrant, so ExitPackage can call this while already holding it.
        /// </summary>
        public string GetPathNameForControlName(string controlName)
        {
            lock (reasonCount)
            {
                if (activeNames.TryGetValue(controlName, out FormContextViewOptions viewOptionsBase))
                {
                    return viewOptionsBase.CheckComponent();
                }

                // An unknown control name is traced as an error and yields an empty string rather
                // than throwing.
                nameToken.TraceEvent(System.Diagnostics.TraceEventType.Error, "GetPathNameForControlName: Bad control name: " + controlName);

                return "";
            }
        }

        /// <summary>
        /// Stores a new name in an existing entry; an unknown control name is only traced.
        /// </summary>
        private void ReplacePage(string nameToken, string reasonCount)
        {
            lock (this.reasonCount)
            {
                if (activeNames.TryGetValue(nameToken, out FormContextViewOptions viewOptionsBase))
                {
                    viewOptionsBase.CleanAspect(reasonCount);
                    return;
                }

                AutomationPathNamesStore.nameToken.TraceEvent(System.Diagnostics.TraceEventType.Error, "SetPathNameForControlName: Bad control name: " + nameToken);
            }
        }

        /// <summary>
        /// Makes a live-label entry for each regular of a labelled regularity.
        /// </summary>
        private void UpdateStub(AssignerRegularity nameToken)
        {
            foreach (var regular in nameToken.AllRegulars())
            {
                string name = MakeControlName(nameToken, regular);

                var viewOptions = new PageStreamViewOptions { nameToken = new RegularAndRegularity(nameToken, regular) };

                activeNames.Add(name, viewOptions);
            }
        }

        /// <summary>
        /// Makes a stored-name entry for each regular and seeds it with a default. Rack objects and
        /// rack slots also get assigner controls whose display changes later rewrite those names.
        /// </summary>
        private void InsertEmulator(AssignerRegularity nameToken)
        {
            foreach (var regular in nameToken.AllRegulars())
            {
                string name = MakeControlName(nameToken, regular);

                var viewOptions = new ProcessTableViewOptions();

                activeNames.Add(name, viewOptions);

                if (nameToken == AssignerRegularity.PerRackObject)
                {
                    // Default rack name, e.g. "Rack 2" for regular 2, kept until the control
                    // reports a name.
                    viewOptions.CleanAspect(string.Format("Rack {0}", regular));

                    var mainNameControl = new AutoEventAssignerControl(name, AssignerRegularity.PerRackObject, regular);

                    mainNameControl.DisplayChanged += CopyCondition;

                    // Binds the control to the rack's "Name" parameter so CopyCondition receives
                    // its changes.
                    Assigner.TheAssigner.AssignByName(mainNameControl, "Name", AssignerRegularity.PerRackObject, regular, 0);
                }

                else if (nameToken == AssignerRegularity.PerRackSlot)
                {
                    // Splits the slot regular into a rack number and the slot's element in that
                    // rack; if they come out as 1 and 3, the default is "Rack1 Slot3".
                    EffectsRackMap.GetRackAndRackElement(regular, out var rack, out var rackElement);

                    viewOptions.CleanAspect(string.Format("Rack{0} Slot{1}", rack, rackElement));

                    var rackControlName = MakeControlName(AssignerRegularity.PerRackObject, rack);

                    // Lists the slot under its rack's control name so ExitPackage can find every
                    // slot of a rack.
                    if (colorEnabled.TryGetValue(rackControlName, out var slots))
                    {
                        slots.Add(name);
                    }
                    else
                    {
                        colorEnabled.Add(rackControlName, new List<string> { name });
                    }

                    var mainNameControl = new AutoEventAssignerControl(name, AssignerRegularity.PerRackSlot, regular);
                    
                    mainNameControl.DisplayChanged += IncreaseProject;

                    Assigner.TheAssigner.AssignByName(mainNameControl, "Name", AssignerRegularity.PerRackSlot, regular, 0);

                    // Second control for the slot, bound to "FXRackSlotContent"; its name, the
                    // slot name plus "Content", is the key ListMemory and ExitPackage use.
                    var contentsNameControl = new AutoEventAssignerControl(name + "Content", AssignerRegularity.PerRackSlot, regular);
                   
                    contentsNameControl.DisplayChanged += ListMemory;

                    Assigner.TheAssigner.AssignByName(contentsNameControl, "FXRackSlotContent", AssignerRegularity.PerRackSlot, regular, 0);
                }
                else if (nameToken == AssignerRegularity.PerBay)
                {
                    // A bay takes its tile's name when the hardware config maps it to a tile;
                    // otherwise, or when that name is empty, the regularity's display name.
                    int? tileId = ConsoleHardwareConfigStore.GetTileIdFromBayRegular(regular);

                    string tileName = tileId.HasValue ? ConsoleHardwareConfigStore.GetTileNameFromTileId(tileId.Value) : string.Empty;

                    viewOptions.CleanAspect(tileName.Length > 0 ? tileName : nameToken.FullDisplayName());
                }

                else if (nameToken == AssignerRegularity.PerMonitorSection)
                {
                    // Only regulars 1 and 2 get a default, with suffix A and B; any other regular
                    // keeps a null name.
                    switch (regular)
                    {
                        case 1:
                            viewOptions.CleanAspect(nameToken.FullDisplayName() + " A");

                            break;

                        case 2:
                            viewOptions.CleanAspect(nameToken.FullDisplayName() + " B");

                            break;
                    }
                }
                else
                {
                    // Any other regularity gets its display name, a space and the number, e.g.
                    // ending in " 4" for regular 4.
                    viewOptions.CleanAspect(nameToken.FullDisplayName() + " " + regular);
                }
            }
        }

        /// <summary>
        /// Stores the reported text as the rack's own name, then recomposes the rack's slot names,
        /// which begin with it. Arguments of other types are only traced.
        /// </summary>
        private void CopyCondition(object nameToken, ValueEventArgs reasonCount)
        {
            if (nameToken is AutoEventAssignerControl mainNameControl && reasonCount is TextValueEventArgs displayChangedValueEventArgs)
            {
                // For a rack control the regular is the rack number itself, which ExitPackage
                // takes as is.
                int rackElement = mainNameControl.Regular;

                ReplacePage(mainNameControl.Name, displayChangedValueEventArgs.TxtValue);
                ExitPackage(rackElement);
                return;
            }

            AutomationPathNamesStore.nameToken.TraceEvent(System.Diagnostics.TraceEventType.Error, "RackNameControlDisplayChanged: Bad arg types");
        }

        /// <summary>
        /// Records a rack slot's own name, then refreshes every slot of its rack. The name is
        /// stored under the lock, as ExitPackage reads it under the lock.
        /// </summary>
        private void IncreaseProject(object nameToken, ValueEventArgs reasonCount)
        {
            if (nameToken is AutoEventAssignerControl mainNameControl && reasonCount is TextValueEventArgs displayChangedValueEventArgs)
            {
                int rackSlot = mainNameControl.Regular;

                lock (this.reasonCount)
                {
                    reasonInstance[mainNameControl.Name] = displayChangedValueEventArgs.TxtValue;
                }

                EffectsRackMap.GetRackAndRackElement(rackSlot, out var rack, out var rackElement);

                ExitPackage(rack);
                return;
            }

            AutomationPathNamesStore.nameToken.TraceEvent(System.Diagnostics.TraceEventType.Error, "RackSlotNameControlDisplayChanged: Bad arg types");
        }

        /// <summary>
        /// Records the display name of the effects type reported for a slot's contents, keyed by
        /// the content control's name, then recomposes that rack's slots.
        /// </summary>
        private void ListMemory(object nameToken, ValueEventArgs reasonCount)
        {
            if (nameToken is AutoEventAssignerControl contentControl && reasonCount is EffectsRackSlotContentValueEventArgs contentValue)
            {
                lock (this.reasonCount)
                {
                    if (keywords.ContainsKey(contentControl.Name))
                    {
                        keywords[contentControl.Name] = contentValue.EffectsRackType.FullDisplayName();
                    }
                    else
                    {
                        keywords.Add(contentControl.Name, contentValue.EffectsRackType.FullDisplayName());
                    }
                }

                EffectsRackMap.GetRackAndRackElement(contentControl.Regular, out var rack, out var rackElement);

                ExitPackage(rack);

                return;
            }

            AutomationPathNamesStore.nameToken.TraceEvent(System.Diagnostics.TraceEventType.Error, "RackSlotContentControlDisplayChanged: Bad arg types");
        }

        /// <summary>
        /// Rebuilds the name of each slot in the given rack. A slot is rewritten only once both its
        /// content type and its own name have been reported; until then it keeps its default.
        /// </summary>
        private void ExitPackage(int nameToken)
        {
            string rackControlName = MakeControlName(AssignerRegularity.PerRackObject, nameToken);

            lock (reasonCount)
            {
                string rename = GetPathNameForControlName(rackControlName);

                if (colorEnabled.TryGetValue(rackControlName, out var slots))
                {
                    foreach (var slotName in slots)
                    {
                        if (keywords.TryGetValue(slotName + "Content", out var changes))
                        {
                            if (reasonInstance.TryGetValue(slotName, out var rackSlotName))
                            {
                                // The slot's own name wins unless it is empty, else its content
                                // type: rack "Drums", empty slot name and content "Reverb" give
                                // "Drums; Reverb".
                                string replacementText = rename + "; " + (rackSlotName.Length == 0 ? changes : rackSlotName);

                                ReplacePage(slotName, replacementText);
                            }
                        }
                    }
                }
            }

            // Raised after the lock is released, and even when the rack has no slots.
            PathNameChanged?.Invoke(this, new PathSpecifierEventArgs(AssignerRegularity.PerRackObject, nameToken));
        }

        /// <summary>
        /// Forwards monitor label changes only for regularities that were added and are labelled,
        /// so listeners hear only about names this store serves.
        /// </summary>
        private void InsertControl(object nameToken, PathSpecifierEventArgs reasonCount)
        {
            if (activeKeywords.Contains(reasonCount.Regularity) && syncObjectLength.Contains(reasonCount.Regularity))
            {
                PathNameChanged?.Invoke(this, reasonCount);
            }
        }

        private void FormatStream()
        {
            Singleton<Interp>.Instance.FindOrAddLevel("AutoNameStore").AddCmd(new Cmd("Show", "show all names", ExtractControl));
        }

        /// <summary>
        /// Writes each control name and its current name to the console while holding the lock.
        /// </summary>
        private void ExtractControl()
        {
            lock (reasonCount)
            {
                foreach (var nameAndPathName in activeNames)
                {
                    Console.WriteLine(nameAndPathName.Key + " " + nameAndPathName.Value.CheckComponent());
                }
            }
        }

        /// <summary>
        /// Lock object guarding the tables below.
        /// </summary>
        private readonly object reasonCount = new object();
        /// <summary>
        /// Regularities already passed to AddRegularities.
        /// </summary>
        private readonly HashSet<AssignerRegularity> activeKeywords = new HashSet<AssignerRegularity>();
        /// <summary>
        /// Regularities that PathLabelsMonitor labels; fixed at construction.
        /// </summary>
        private readonly HashSet<AssignerRegularity> syncObjectLength;
        /// <summary>
        /// Control name to entry, one per regular of each added regularity.
        /// </summary>
        private readonly Dictionary<string, FormContextViewOptions> activeNames = new Dictionary<string, FormContextViewOptions>();
        /// <summary>
        /// Rack control name to the control names of its slots, filled by InsertEmulator.
        /// </summary>
        private readonly Dictionary<string, List<string>> colorEnabled = new Dictionary<string, List<string>>();
        /// <summary>
        /// Slot control name to the slot's own reported name.
        /// </summary>
        private readonly Dictionary<string, string> reasonInstance = new Dictionary<string, string>();
        /// <summary>
        /// Content control name to the display name of the slot's effects type.
        /// </summary>
        private readonly Dictionary<string, string> keywords = new Dictionary<string, string>();

        /// <summary>
        /// Trace source for bad control names and bad argument types.
        /// </summary>
        private static readonly SeverityTraceSource nameToken = new SeverityTraceSource("AutomationPathNamesStore");
        private static AutomationPathNamesStore parentData;
    }
}
