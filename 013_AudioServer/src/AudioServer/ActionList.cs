using PRIRORA.NetworkTypes;
using PRIRORA.AssignerLib;
using PRIRORA.UtilsLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.CmdInterp;
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AudioServer.SystemCapabilities;

namespace AudioServer
{
    /// <summary>
    /// A class which manages the creation and allocation of a set of Regulars, maintaining a count of the number currently being used.
    /// It maintains a control defining the number currently required, and ones for the number currently permitted.
    /// </summary>
    internal class ActionList
    {
        /// <summary>
        /// The counter site that holds the number of paths requested; it is re-evaluated whenever
        /// limits or the enabled count change.
        /// </summary>
        private readonly PluginSite numPathsSite;
        private readonly AssignerRegularity regularity;
        private int dspLimitedMax;
        private int limitedMax;
        private readonly ReadonlyIntAssignerFunction maxPathsFunction;
        private readonly ReadonlyIntAssignerFunction dspPathsUsedFunction;
        private readonly ReadonlyIntAssignerFunction maxDspPathsFunction;
        /// <summary>
        /// Every regular the regularity can have, keyed by its number; built once in the
        /// constructor and never added to afterwards.
        /// </summary>
        private readonly Dictionary<int, ProjectLoader> regulars = new Dictionary<int, ProjectLoader>();
        /// <summary>
        /// The regulars currently holding an allocation; its size never exceeds dspLimitedMax at
        /// the moment an entry is added.
        /// </summary>
        private readonly HashSet<ProjectLoader> enabledRegulars = new HashSet<ProjectLoader>();
        private readonly object countLock = new object();

        /// <summary>
        /// Creates all the possible Regulars of the given type, and the controls reporting how many are used and permitted.
        /// </summary>
        /// <param name="regularity">Regular type.</param>
        /// <param name="allEnabled">true = the number requested starts at the number of regulars created, false = it starts at 0.</param>
        /// <param name="cmdLevel">Cmd level is null when ActionList is being used just to init DSP paths used by Path.</param>
        public ActionList(AssignerRegularity regularity, bool allEnabled, CmdLevel cmdLevel = null)
        {
            // Must be set before the limit queries and loader construction below, which all read
            // it.
            this.regularity = regularity;
            
            // Set Max number of regulars allowed by the system by default....
            dspLimitedMax = Singleton<PRIRORA.AudioServer.SystemCapabilities.SystemCapabilitiesManager>.Instance.DspLimitedNumRegulars(regularity);            // Limited by DSP resource allocation
            limitedMax = Singleton<PRIRORA.AudioServer.SystemCapabilities.SystemCapabilitiesManager>.Instance.LimitedNumRegulars(regularity);            // Limited by Path.Max(Mono/Stereo/16/32/48/64), i.e. Max number of monitor outputs able to process.
            //NOTE: This assumes each Monitor Path processes the same number of channels. Given this is only used to manage regulars, not specifically Monitors,
            //      then this is acceptable, because it ensures we always have at least the min required for any, which is the most we'll ever need for any. 
            Singleton<PRIRORA.AudioServer.SystemCapabilities.SystemCapabilitiesManager>.Instance.DspLimitedNumRegularsChanged += OnRegularLimitsChanged;
            Singleton<PRIRORA.AudioServer.SystemCapabilities.SystemCapabilitiesManager>.Instance.LimitedNumRegularsChanged += OnRegularLimitsChanged;

            //create all the possible Regulars
            foreach (int j in AssignerRegularityHelper.AllRegulars(regularity))
            {
                // The last argument is the inverse of allEnabled, matching the initial value given
                // to the counter site below.
                ProjectLoader loader = new ProjectLoader(regularity, j, this, !allEnabled);
                Singleton<WindowScope>.Instance.Add(loader);   //register with win id service
                regulars.Add(j, loader);
            }

            // For example a regularity named Stereo gives the site name NumStereoPaths.
            string sz = "Num" + regularity.ToString() + "Paths";

            // Created after the loaders, so the starting count can equal the number just created
            // when allEnabled is true.
            numPathsSite = new PluginSite(sz, AssignerRegularity.System, 0, 0, regularity, this, allEnabled ? AssignerRegularityHelper.NumRegulars(regularity) : 0, !allEnabled);     // Set counter plugin site to the number of regulars we've created, or 0.
            numPathsSite.EnableSolution();

            // Reads the enabled count at construction; normally 0 here since nothing has been
            // enabled yet.
            dspPathsUsedFunction = new ReadonlyIntAssignerFunction(regularity.ToString() + "DspPathsUsed", AssignerRegularity.System, 0, 0, AddAspect());
            maxDspPathsFunction = new ReadonlyIntAssignerFunction(regularity.ToString() + "MaxDspPaths", AssignerRegularity.System, 0, 0, dspLimitedMax);
            maxPathsFunction = new ReadonlyIntAssignerFunction(regularity.ToString() + "MaxPaths", AssignerRegularity.System, 0, 0, limitedMax);
        
            // Diagnostic commands are only registered when a parent level is supplied.
            if (cmdLevel != null)
            {
                CmdLevel cwlvl = new CmdLevel(regularity.ToString(), regularity.ToString() + " NonFormattedPath diagnostics.");
                cwlvl.AddCmd(new Cmd("SHOW", "<regular> Displays info on specified path.", ShowRegularCmd));
                cwlvl.AddCmd(new Cmd("NUM", "Displays number of regulars enabled.", NumRegularsCmd));
                cwlvl.AddCmd(new Cmd("SETNUM", "<num regulars> Sets number of regulars enabled.", SetNumRegularsCmd));

                cmdLevel.AddCmd(cwlvl);
            }
        }

        public ProjectLoader ClearStore(int index)
        {
            ProjectLoader tmp;
            // TryGetValue leaves tmp null when the index was never created, so callers must handle
            // null.
            regulars.TryGetValue(index, out tmp);     // return null if regular not created.
            return tmp;
        }

        public void CloneView(int numRegulars)
        {
            // Requests above the site's current grouped maximum are dropped silently rather than
            // clamped.
            if (numRegulars <= numPathsSite.GroupedMax)          // GenericFunctionLib will control number permitted (per MaxPaths).
            {
                numPathsSite.SetValue(new RealValueEventArgs(numRegulars));
            }
        }

        public int AllocateImage()
        {
            return AssignerRegularityHelper.NumRegulars(regularity);
        }

        public int SelectQueue()
        {
            return limitedMax;  // Max# paths in Path (16 for Stereo outputs)
        }

        public int DeleteNetwork()
        {
            return dspLimitedMax;    // Current Max Regulars...
        }

        /// <summary>
        /// Returns a snapshot; the count can change as soon as the lock is released.
        /// </summary>
        public int AddAspect()
        {
            lock (countLock)
            {
                return enabledRegulars.Count;
            }
        }

        /// <summary>
        /// Limits are re-read from the capabilities manager rather than taken from the event, so
        /// both values are always refreshed together.
        /// </summary>
        private void OnRegularLimitsChanged(object sender, AssignerRegularityEventArgs e)
        {
            if (e.Regularity == regularity)
            {
                dspLimitedMax = Singleton<PRIRORA.AudioServer.SystemCapabilities.SystemCapabilitiesManager>.Instance.DspLimitedNumRegulars(regularity);
                limitedMax = Singleton<PRIRORA.AudioServer.SystemCapabilities.SystemCapabilitiesManager>.Instance.LimitedNumRegulars(regularity);

                maxDspPathsFunction.SendValue(dspLimitedMax);     // Limited by DSP resource allocation
                maxPathsFunction.SendValue(limitedMax);     // Limited by Path.Max(Mono/Stereo/16/32/48/64), i.e. Max number of monitor outputs able to process.

                // Re-evaluated last so the site sees the new maxima already published.
                this.numPathsSite.EnableSolution();                // Updates the PluginSite(NumOutPaths) source.
            }
        }

        /// <summary>
        /// Returns true if the regular is enabled after the call, including when it already was;
        /// returns false only when the DSP limit is full.
        /// </summary>
        public bool OpenFile(ProjectLoader regular)
        {
            bool isInHashSet;
            bool result = false;

            //first check whether list already  contains 'authorisationRegular', if so return true;
            lock (countLock)
            {
                if (enabledRegulars.Contains(regular))
                {
                    return true;                        // Allow an already active regular to return true (don't add it, its already there).
                }
                //otherwise, if addition will result in count set being within limits ... allocate new regular
                else if (enabledRegulars.Count < dspLimitedMax)              //if number of regulars allocated is < max permitted 
                {
                    result = enabledRegulars.Add(regular);                // Add to open set.   
                    isInHashSet = true;  
                } else {
                    isInHashSet = false;
                }
            }

            // Displays are updated outside the lock, and only when the set actually changed.
            if (result)
            {
                UpdateEnabledCount();
            }

            return isInHashSet;
        }


        /// <summary>
        /// Releases a regular's slot; removing one that is not enabled is a no-op and sends no
        /// update.
        /// </summary>
        public void InsertComponent(ProjectLoader regular)
        {
            bool foundInSet;
            lock (countLock)
            {
                foundInSet = enabledRegulars.Remove(regular);      // Remove from open set, if present.
            }
            if (foundInSet)
            {
                UpdateEnabledCount();
            }
        }

        private void UpdateEnabledCount()
        {
            // Null checks keep this usable if it runs before the constructor has created these
            // members.
            if (dspPathsUsedFunction != null)
            {
                dspPathsUsedFunction.SendToDisplays(new IntValueEventArgs(AddAspect()));     // Num being used....
            }

            if (numPathsSite != null)
            {
                numPathsSite.EnableSolution();
            }
        }

        private void ShowRegularCmd() {
            Singleton<Interp>.Instance.GetInt(out int i);

            var output = ClearStore(i);
            if (output == null)
            {
                Console.WriteLine($"Regular {i} not created.");
            }
            else
            {
                Console.WriteLine($"Regular {i} : {output} : ({(output.InUse ? "InUse" : "NotInUse")}/" +
                    $"{(output.FormatProcess ? "Enabled" : "Disabled")}).");
            }
        }

        private void NumRegularsCmd() {
            // InUse is counted over all created regulars, which can differ from the enabled count
            // printed next.
            Console.WriteLine($"Num Regulars InUse = {regulars.Values.Count(d => d.InUse)} (GenericFunction requests {numPathsSite.CurrentIntValue}).");

            int nEnabled;
            lock (countLock)    // Lock currentRegulars...
            {
                nEnabled = enabledRegulars.Count;
            }
            Console.WriteLine($"Num Regulars InUse AND Enabled = {nEnabled}.");

            Console.WriteLine($"Max regulars currently allowed by Num Paths GenericFunction = {(int)numPathsSite.GroupedMax}.");

        }

        private void SetNumRegularsCmd() {
            Singleton<Interp>.Instance.GetInt(out int i);
            CloneView(i);
        }
    }
}
