/*
 * Shows one function group image on a range of control groups. The image's qualifier and zone come
 * from display values of a network function. OnDisplayChanged records each new regularity and zone
 * pair and, unless the fixed selection is on, copies it into the values to draw. DisposeDirectory
 * switches between those received values with defaultImage and the fixed functionRegularity and
 * functionZone with unqualifiedImage. Both paths call UpdateState, which snapshots qualifier, zone
 * and imageName into sharedState under stateLock and signals a background thread. That thread
 * builds a FunctionGroupId, or uses fixedFunctionGroup when the qualifier is zero, and applies the
 * result to every control group.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using AssignerGroups;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace GraphicsAssigner
{
    /// <summary>
    /// Selection of the image to show based on a function group
    /// </summary>
    public class TemplateListRegistryTree
    {
        public static readonly SeverityTraceSource parentVersion =
            new SeverityTraceSource("TileSelectedPathGroupAssigner", true);

        /// <summary>
        /// Each control group in the range is looked up with subindex 0.
        /// </summary>
        private const int ControlGroupSubIndex = 0;
        /// <summary>
        /// Subindex for every FunctionGroupId the assign thread builds.
        /// </summary>
        private const int FunctionGroupSubIndex = 0;

        /// <summary>
        /// valueLock is taken when the working and received values are written; stateLock guards
        /// only sharedState, which the thread copies.
        /// </summary>
        private readonly object valueLock = new object();
        private readonly object stateLock = new object();
        private readonly List<RegistryTree> controlGroups;
        private readonly AutoResetEvent stateChanged = new AutoResetEvent(false);

        private string imageName; // The name of the image to display
        private AssignerRegularity qualifier; // The qualifier for the image when qualified

        private int zone; // The zone identifier for the fully qualified function entity drawn
        /// <summary>
        /// Starting at -1 makes the first display value count as new unless its zone is also -1 and
        /// its regularity equals the default.
        /// </summary>
        private int receivedZone = -1; // The zone identifier default for the image when qualified

        private readonly AutoEventAssignerControl displayControl; // The Auto event assigner control used
                                                 // with a qualified function group
        private readonly string unqualifiedImage; // The image to display if the function is unqualified

        private readonly AssignerRegularity functionRegularity; // The regularity for the group function that is to be displayed
                                        // NOTE: this is also the regularity for the NetworkFunction to query
        private readonly FunctionGroupId fixedFunctionGroup; // If this is set the function group is not required, use this
        private readonly int functionZone; // The zone identifier for the nameless (no qualifier) function group
        private readonly string defaultImage; // The default image, this is displayed if the function group display value
                                       // cannot be resolved
        private AssignerRegularity receivedRegularity; // The regularity of the last display value received for the NetworkFunction
        /// <summary>
        /// When true, display values are only recorded and the fixed function values are drawn
        /// instead.
        /// </summary>
        private bool fixedSelection;

        private struct ImageState
        {
            public AssignerRegularity Qualifier;
            public int Zone;
            public string ImageName;

            public void CopyFrom(ImageState other)
            {
                Qualifier = other.Qualifier;
                Zone = other.Zone;
                ImageName = other.ImageName;
            }
        }

        /// <summary>
        /// Written by UpdateState and copied by the assign thread, both under stateLock.
        /// </summary>
        private ImageState sharedState;

        public TemplateListRegistryTree(string controlGroupName, AssignerRegularity controlGroupRegularity,
                                        int firstIndex,
                                        int lastIndex, string defaultImage, string unqualifiedImage,
                                        AssignerRegularity functionRegularity, int functionZone,
                                        NetworkFunctionId networkFunctionId, FunctionGroupId fixedFunctionGroup = null)
        {
            // Get the ControlGroup we are part of
            this.controlGroups = new List<RegistryTree>(1 + lastIndex - firstIndex);
            // The range is inclusive: firstIndex 2 and lastIndex 4 look up groups 2, 3 and 4,
            // matching the capacity 1 + 4 - 2 = 3. If lastIndex is one below firstIndex, the list
            // stays empty.
            for (int i = firstIndex; i <= lastIndex; i++)
            {
                ControlGroupId controlGroupId = new ControlGroupId(controlGroupName, controlGroupRegularity, i, ControlGroupSubIndex);
                RegistryTree g = Singleton<MenuService>.Instance.SelectDirectoryAndTestStream(controlGroupId);
                // Any missing group stops construction with an ArgumentException, before the
                // thread or the display control is created.
                if (null == g)
                {
                    parentVersion.TraceEvent(TraceEventType.Error, 0,
                                        "Cannot find control group {0}", controlGroupId);
                    throw new ArgumentException("TileSelectedPathGroupAssigner: Cannot find control group " +
                                                controlGroupId);
                }

                this.controlGroups.Add(g);
            }
            this.defaultImage = defaultImage;
            this.fixedFunctionGroup = fixedFunctionGroup;
            this.unqualifiedImage = unqualifiedImage;
            this.functionRegularity = functionRegularity;
            this.functionZone = functionZone;

            fixedSelection = false;
            // Nothing is signalled here, so nothing is drawn until the first new display value or
            // the first switch to the fixed selection.
            this.imageName = this.defaultImage;

            // Create the assign thread
            Thread thread = new Thread(AssignThread)
            {
                IsBackground = true,
                Name = string.Format("TileSelectedPathGroupAssigner {0} Assign Thread", controlGroupName)
            };
            StoreEventArgsStubLoader.QuoteOptions(thread);
            thread.Start();

            // Create the control to pull the display value
            this.displayControl = new AutoEventAssignerControl("Automatic", AssignerRegularity.Automatic, 0, 0);
            this.displayControl.DisplayChanged += OnDisplayChanged;
            // From here on, display values of the network function arrive through
            // OnDisplayChanged.
            Assigner.TheAssigner.AssignById(this.displayControl, networkFunctionId, networkFunctionId.Location);
        }

        public void DisposeDirectory(bool useFixed)
        {
            // Repeating the current mode changes nothing and queues no redraw.
            if (fixedSelection == useFixed)
            {
                return;
            }

            fixedSelection = useFixed;

            if (fixedSelection)
            {
                lock (valueLock)
                {
                    zone = functionZone;
                    qualifier = functionRegularity;
                    imageName = unqualifiedImage;
                }
            }
            else
            {
                lock (valueLock)
                {
                    // Switching back restores the last received regularity and zone, or zone -1
                    // and the default regularity if no display value has arrived.
                    zone = receivedZone;
                    qualifier = receivedRegularity;
                    imageName = defaultImage;
                }
            }

            UpdateState();
        }

        private void OnDisplayChanged(object sender, ValueEventArgs args)
        {
            // Display values of any other argument type are ignored.
            RegularityRegularValueEventArgs e = args as RegularityRegularValueEventArgs;
            if (null != e)
            {
                // A value is new when its regularity or its zone differs: if the last value was
                // zone 3, an incoming zone 3 with the same regularity is dropped and zone 4 is
                // taken.
                bool newDisplayValue = ((e.Regularity != receivedRegularity)
                                        || (e.Regular != receivedZone));
                if (newDisplayValue)
                {
                    bool update = false;
                    lock (valueLock)
                    {
                        receivedRegularity = e.Regularity;
                        receivedZone = e.Regular;

                        // While the fixed selection is on, the value is only stored, so a later
                        // DisposeDirectory(false) can use it.
                        if (false == fixedSelection)
                        {
                            qualifier = receivedRegularity;
                            zone = receivedZone;
                            update = true;
                        }
                    }

                    if (update)
                    {
                        // UpdateState runs after valueLock has been released.
                        UpdateState();
                    }
                }
            }
        }

        private void UpdateState()
        {
            lock (stateLock)
            {
                sharedState.Qualifier = qualifier;
                sharedState.Zone = zone;
                sharedState.ImageName = imageName;
            }
            // Because the event auto-resets, a burst of updates may produce a single redraw that
            // uses the last snapshot.
            stateChanged.Set();
        }

        private void AssignThread()
        {
            StoreEventArgsStubLoader.QuoteOptions();
            ImageState logic = new ImageState();

            while (stateChanged.WaitOne())
            {
                try
                {
                    lock (stateLock)
                    {
                        logic.CopyFrom(sharedState);
                    }

                    FunctionGroupId newFunctionGroupId;
                    // A zero qualifier means unqualified, so the fixed function group is used
                    // instead; it is null when none was passed to the constructor.
                    if (0 != logic.Qualifier)
                    {
                        newFunctionGroupId = new FunctionGroupId(logic.ImageName, logic.Qualifier,
                                                                 logic.Zone, FunctionGroupSubIndex);
                    }
                    else
                    {
                        newFunctionGroupId = fixedFunctionGroup;
                    }

                    // Null occurs only for a zero qualifier with no fixedFunctionGroup given;
                    // every group in the range is then emptied.
                    if (null == newFunctionGroupId)
                    {
                        // This image becomes empty
                        foreach (RegistryTree group in controlGroups)
                        {
                            Singleton<MenuService>.Instance.AllocateToolboxAndTestStream(group);
                        }
                    }
                    else
                    {
                        // Get the Registration, if available
                        MenuStream registration =
                            Singleton<MenuService>.Instance.DeleteAssemblyAndTestStream(newFunctionGroupId);
                        // If the lookup fails, the groups keep their current image and only an
                        // error is traced.
                        if (null != registration)
                        {
                            // Update all FunctionGroups with this image
                            foreach (RegistryTree group in controlGroups)
                            {
                                Singleton<MenuService>.Instance.NavigateDomainAndTestStream(group, registration);
                            }
                        }
                        else
                        {
                            parentVersion.TraceEvent(TraceEventType.Error, 0, "Failed to find FunctionGroup {0}",
                                                newFunctionGroupId);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Only the message is traced, and the loop continues, so a failing pass does
                    // not stop later updates.
                    parentVersion.TraceEvent(TraceEventType.Error, 0, ex.Message);
                }
            }
        }
    }
}
