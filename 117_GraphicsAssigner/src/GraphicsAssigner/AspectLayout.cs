/*
 * Binds a fixed range of control groups to a function group that is chosen either by a selector
 * function or by a fixed keypad group. The constructor resolves one control group for each regular
 * from firstRegular to lastRegular, starts a background worker and subscribes to the selector.
 * SelectorChanged and OnKeypadGroup set the current regularity, regular and group name under
 * selectionLock. ScheduleUpdate then copies those values into configStore under stateLock and
 * signals updateToggle. ProcessUpdates wakes on that signal, takes a snapshot and applies a
 * function group built from it, or the default group, or calls JoinAction when there is neither.
 */
namespace GraphicsAssigner
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Threading;
    using AssignerGroups;
    using PRIRORA.AssignerLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.Severity;
    using PRIRORA.UtilsLib;

    public class AspectLayout
    {
        #region Static Fields
        /// <summary>
        /// Shared by every instance, so constructor and worker errors from all layouts go to the
        /// same trace source.
        /// </summary>
        public static readonly SeverityTraceSource TileSelectedPathGroupAssignerTraceSource = new SeverityTraceSource("TileSelectedPathGroupAssigner", true);
        #endregion

        #region Constants

        private const int minimumRowLength = 0;

        private const int maximumBreaks = 0;

        #endregion

        #region Fields
        /// <summary>
        /// Holds one resolved control group per regular in the constructor's inclusive range, in
        /// ascending order; the worker applies every update to all of them.
        /// </summary>
        private readonly List<AspectToken> controlGroups;

        private string currentGroupName;

        /// <summary>
        /// Together with currentGroupName and currentRegular, this is the target the worker should
        /// apply next, guarded by selectionLock.
        /// </summary>
        private AssignerRegularity currentRegularity;

        private int currentRegular;

        private readonly AutoEventAssignerControl selectorListener;

        private readonly string keypadGroupName;

        private readonly AssignerRegularity keypadRegularity;

        private readonly FunctionGroupId defaultGroup;

        private readonly int keypadRegular;

        private readonly string groupName;

        /// <summary>
        /// Holds the last value reported by the selector, kept even while the keypad group is
        /// active so that turning keypad mode off can restore it.
        /// </summary>
        private AssignerRegularity selectedRegularity;

        /// <summary>
        /// While true, selector events are recorded in the selected fields but do not change the
        /// current target.
        /// </summary>
        private bool keypadGroup;

        /// <summary>
        /// Holds the pending snapshot that ScheduleUpdate writes and the worker copies, both under
        /// stateLock; being a struct field, its members are changed in place.
        /// </summary>
        private PendingState configStore;

        /// <summary>
        /// Starts at -1 so the first selector event always counts as a change, even one with
        /// regular 0 and the default regularity.
        /// </summary>
        private int selectedRegular = -1;

        /// <summary>
        /// Two separate locks are used: selectionLock guards the current target fields and
        /// stateLock guards configStore, so the worker's copy never waits on selection changes.
        /// </summary>
        private readonly object selectionLock = new object();

        private readonly object stateLock = new object();

        /// <summary>
        /// Is an auto-reset event, so several Set calls made before the worker wakes collapse into
        /// one pass that uses the latest snapshot.
        /// </summary>
        private readonly AutoResetEvent updateToggle = new AutoResetEvent(false);
        #endregion

        #region Constructors and Destructors

        public AspectLayout(
            string controlGroupName,
            AssignerRegularity controlRegularity,
            int firstRegular,
            int lastRegular,
            string functionGroupName,
            string keypadFunctionGroupName,
            AssignerRegularity keypadFunctionRegularity,
            int keypadFunctionRegular,
            NetworkFunctionId selectorFunction,
            FunctionGroupId defaultFunctionGroup = null)
        {
            // Sets the capacity to the count of regulars, for example firstRegular 3 and
            // lastRegular 5 give 3 groups; if lastRegular is below firstRegular - 1, the negative
            // capacity makes the List constructor throw.
            this.controlGroups = new List<AspectToken>(1 + lastRegular - firstRegular);

            for (var i = firstRegular; i <= lastRegular; i++)
            {
                var hk = new ControlGroupId(controlGroupName, controlRegularity, i, 0);
                var keyboardResource = Singleton<PackageQueue>.Instance.OpenVector(hk);

                // A single missing control group aborts construction after tracing it, before the
                // worker thread is created or the selector is subscribed.
                if (keyboardResource == null)
                {
                    TileSelectedPathGroupAssignerTraceSource.TraceEvent(
                        TraceEventType.Error, 0, "Cannot find control group {0}", hk);
                    throw new ArgumentException("TileSelectedPathGroupAssigner: Cannot find control group " + hk);
                }

                this.controlGroups.Add(keyboardResource);
            }

            this.groupName = functionGroupName;
            this.defaultGroup = defaultFunctionGroup;
            this.keypadGroupName = keypadFunctionGroupName;
            this.keypadRegularity = keypadFunctionRegularity;
            this.keypadRegular = keypadFunctionRegular;
            this.keypadGroup = false;
            // Starts on the normal group name; nothing is applied until a selector event or a
            // keypad switch schedules the first update.
            this.currentGroupName = this.groupName;

            // Runs as a background thread so it does not keep the process alive; it loops for the
            // lifetime of the process, waiting on updateToggle.
            var translateThread = new Thread(this.ProcessUpdates)
            {
                IsBackground = true,
                Name = string.Format("TileSelectedPathGroupAssigner {0} Assign Thread", controlGroupName)
            };

            Utils.CommandTableAspectToken.ExitXmlFile(translateThread);
            translateThread.Start();

            // Hooks up the selector listener after the worker has started, so every update it
            // schedules already has a thread waiting for it.
            this.selectorListener = new AutoEventAssignerControl("Automatic", AssignerRegularity.UserButtonEvent, 0, 0);
            this.selectorListener.DisplayChanged += this.SelectorChanged;
            Assigner.TheAssigner.AssignById(this.selectorListener, selectorFunction, selectorFunction.Location);
        }
        #endregion
        #region Event Handlers
        private void SelectorChanged(object sender, ValueEventArgs values)
        {
            // Ignores other argument types, so only regularity/regular values can move the
            // selection.
            var args = values as RegularityRegularValueEventArgs;

            // ReSharper disable once InvertIf
            if (args != null)
            {
                // Compares against the last selection, for example a repeat of regularity R with
                // regular 2 is ignored, while R with regular 3 is stored and may be applied.
                var changed = args.Regularity != this.selectedRegularity || !(args.Regular == this.selectedRegular);
                if (changed)
                {
                    this.selectedRegularity = args.Regularity;
                    this.selectedRegular = args.Regular;

                    bool applied;
                    lock (this.selectionLock)
                    {
                        // Applies the new selection only outside keypad mode; it is still stored
                        // above so a later switch back can use it.
                        applied = !this.keypadGroup;
                        if (applied)
                        {
                            this.currentRegularity = this.selectedRegularity;
                            this.currentRegular = this.selectedRegular;
                        }
                    }

                    if (applied)
                    {
                        this.ScheduleUpdate();
                    }
                }
            }
        }
        #endregion
        #region Methods
        /// <summary>
        /// Switches between the fixed keypad group and the selector's choice; a call with the
        /// current mode returns early and schedules nothing.
        /// </summary>
        public void OnKeypadGroup(bool keyboardEnable)
        {
            if (this.keypadGroup == keyboardEnable)
            {
                return;
            }

            this.keypadGroup = keyboardEnable;
            
            if(this.keypadGroup)
            {                
                lock (this.selectionLock)
                {
                    // Replaces all three target values with the keypad ones, so the selector has
                    // no effect until keypad mode ends.
                    this.currentRegular = this.keypadRegular;
                    this.currentRegularity = this.keypadRegularity;
                    this.currentGroupName = this.keypadGroupName;
                }
            }
            else
            {                 
                lock (this.selectionLock)
                {
                    // Restores the last selection; if the selector never reported one, the
                    // regularity is still the default and the worker falls back to the default
                    // group.
                    this.currentRegular = this.selectedRegular;
                    this.currentRegularity = this.selectedRegularity;
                    this.currentGroupName = this.groupName;
                }
            }
            this.ScheduleUpdate();
        }
        private void ScheduleUpdate()
        {
            lock (this.stateLock)
            {
                // Copies the target into the shared snapshot, so the worker never reads the live
                // fields.
                this.configStore.Regularity = this.currentRegularity;
                this.configStore.Regular = this.currentRegular;
                this.configStore.GroupName = this.currentGroupName;
            }

            this.updateToggle.Set();
        }

        private void ProcessUpdates()
        {
            Utils.CommandTableAspectToken.ExitXmlFile();

            // Keeps a local copy so stateLock is held only while copying, not during the
            // PackageQueue calls.
            var r = new PendingState();

            while (this.updateToggle.WaitOne())
            {
                try
                {
                    lock (this.stateLock)
                    {
                        r.CopyFrom(this.configStore);
                    }

                    FunctionGroupId rfd;

                    // Treats a regularity of 0 as "nothing selected" and uses the default group,
                    // which may be null.
                    if (r.Regularity != 0)
                    {
                        rfd = new FunctionGroupId(r.GroupName, r.Regularity, r.Regular, 0);
                    }
                    else
                    {
                        rfd = this.defaultGroup;
                    }

                    // When there is no group to apply, each control group is passed to JoinAction
                    // and the loop waits for the next signal.
                    if (rfd == null)
                    {
                        foreach (var rc in this.controlGroups)
                        {
                            Singleton<PackageQueue>.Instance.JoinAction(rc);
                        }

                        continue;
                    }

                    var resources = Singleton<PackageQueue>.Instance.AttachVector(rfd);

                    // If the function group cannot be attached, the error is traced and the
                    // control groups are left as they were.
                    if (resources == null)
                    {
                        TileSelectedPathGroupAssignerTraceSource.TraceEvent(
                            TraceEventType.Error, 0, "Failed to find FunctionGroup {0}", rfd);
                        continue;
                    }

                    foreach (var rc in this.controlGroups)
                    {
                        Singleton<PackageQueue>.Instance.DeleteCommand(rc, resources);
                    }
                }
                catch (Exception e)
                {
                    // Logs the exception and keeps the loop running, so one failing update does
                    // not stop later ones.
                    TileSelectedPathGroupAssignerTraceSource.TraceEvent(TraceEventType.Error, 0, e.Message);
                }
            }
        }
        #endregion

        /// <summary>
        /// Holds one snapshot of the target regularity, regular and group name passed from
        /// ScheduleUpdate to the worker.
        /// </summary>
        private struct PendingState
        {
            #region Fields

            public AssignerRegularity Regularity;

            public int Regular;

            public string GroupName;
            #endregion

            #region Public Methods and Operators

            /// <summary>
            /// Copies field by field into the worker's own instance, which is reused on every pass.
            /// </summary>
            public void CopyFrom(PendingState that)
            {
                this.Regularity = that.Regularity;
                this.Regular = that.Regular;
                this.GroupName = that.GroupName;
            }
            #endregion
        }
    }
}
