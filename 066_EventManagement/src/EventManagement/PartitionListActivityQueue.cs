/*
 * An event destination that drives the network function "AFVFire", selected by a regularity and a
 * number, with an optional inverted output. The target and the inverted flag are kept in a
 * protobuf memento and in settings args. Update rebuilds the assigned controls, and resets the
 * target to Undefined/0 when the path-number map viewer gives no display number for it. Fire sends
 * On or Off and then Release to each control. The constructor subscribes to map changes and
 * PrepareForDeletion unsubscribes.
 */
using System.Collections.Generic;
using ProtoBuf;
using PRIRORA.AssignerLib;
using PRIRORA.EventManagement;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.Severity;
using PRIRORA.RalneRen.Platform.PathNumberMapViewer;
using PRIRORA.UtilsLib;

namespace EventManagement
{
    internal class PartitionListActivityQueue : EventDestinationHost
    {
        /// <summary>
        /// Persisted state: regularity, number and the inverted flag as protobuf members 1 to 3;
        /// those numbers identify fields in saved data and must stay stable.
        /// </summary>
        [ProtoContract]
        public class IconContextActivityQueue : EventDestinationHost.EventDestinationHostMemento
        {
            [ProtoMember(1)]
            private readonly AssignerRegularity categoryList;

            [ProtoMember(2)]
            private readonly int query;

            [ProtoMember(3)]
            private readonly bool childNames;

            public IconContextActivityQueue() { }

            /// <summary>
            /// The first two ints go to the base memento; the rest become regularity, number and
            /// inverted, read back through DeleteEmulator, FreeProcess and DisableFile.
            /// </summary>
            public IconContextActivityQueue(int queryHeader, int currentKeywords, AssignerRegularity firstUserData, int timerMap, bool nodeLength)
                : base(queryHeader, currentKeywords)
            {
                categoryList = firstUserData;
                query = timerMap;
                childNames = nodeLength;
            }

            public AssignerRegularity DeleteEmulator => categoryList;

            public int FreeProcess => query;

            public bool DisableFile => childNames;
        }

        private const string queryHeader = "AfvEventDestinationHost";

        protected AssignerRegularity currentKeywords;

        protected int firstUserData;

        private bool timerMap;

        /// <summary>
        /// Maps each assigned network function id to its control; Update fills it, and Destroy
        /// releases and clears it.
        /// </summary>
        protected Dictionary<NetworkFunctionId, EventAssignerControl> nodeLength = new Dictionary<NetworkFunctionId, EventAssignerControl>();

        protected override string DebugTracableTypeName => queryHeader;

        public AssignerRegularity ResolveBookmark => currentKeywords;

        public int FindBookmark => firstUserData;

        public PartitionListActivityQueue(int queryHeader, int currentKeywords, SeverityTraceSource firstUserData)
            : base(queryHeader, currentKeywords, firstUserData)
        {
            // The viewer keeps this handler until PrepareForDeletion removes it, so both steps
            // must stay paired.
            PathNumMapViewer.TheViewer.MapChanged += AttachVector;
        }

        public override void PrepareForDeletion()
        {
            base.PrepareForDeletion();
            PathNumMapViewer.TheViewer.MapChanged -= AttachVector;
        }

        /// <summary>
        /// True when the viewer has a display number for the current regularity and number; -1
        /// means it has none.
        /// </summary>
        private bool CloneContext() => PathNumMapViewer.TheViewer.GetDisplayNumber(currentKeywords, firstUserData) != -1;

        /// <summary>
        /// When the map changes for this host's regularity and the target no longer maps, Update
        /// runs again, which resets the target, and the event manager is asked to refresh the
        /// selected module.
        /// </summary>
        private void AttachVector(object queryHeader, AssignerRegularityEventArgs currentKeywords)
        {
            if (currentKeywords.Regularity == this.currentKeywords && !CloneContext())
            {
                UpdateIfAllowed();
                Singleton<EventManager>.Instance.RequestUpdateSelectedModule(m_eventRoutingId, m_parentRoutingId);
            }
        }

        /// <summary>
        /// Destroy runs first so the old controls are released before the base update and the
        /// rebuild. A control is only created for a defined regularity with a number at or above
        /// that regularity's Min(). The array has one entry, so the loop runs once, and the control
        /// is named from the constant plus the number, e.g. "AfvEventDestinationHost5".
        /// </summary>
        protected override void Update()
        {
            Destroy();
            base.Update();
            if (!CloneContext())
            {
                currentKeywords = AssignerRegularity.Undefined;
                firstUserData = 0;
            }
            if (currentKeywords != AssignerRegularity.Undefined && firstUserData >= currentKeywords.Min())
            {
                var firstUserData = this.firstUserData;
                int[] array = { firstUserData };
                foreach (var num in array)
                {
                    var nodeLength = new NetworkFunctionId("AFVFire", currentKeywords, num, 0, AssignerFunctionLocation.Global);
                    var e = new EventAssignerControl(new ControlId(queryHeader + num, AssignerRegularity.ControlList, m_eventRoutingId, m_parentRoutingId));
                    Assigner.TheAssigner.AssignById(e, nodeLength);
                    this.nodeLength.Add(nodeLength, e);
                }
            }
        }

        public override void Destroy()
        {
            foreach (var value in nodeLength.Values)
            {
                value.PrepareForDestroy();
            }

            nodeLength.Clear();
            base.Destroy();
        }

        /// <summary>
        /// Only a change to the regularity or the number triggers UpdateIfAllowed; setting the same
        /// pair again does nothing.
        /// </summary>
        public void ToggleDomain(AssignerRegularity queryHeader, int currentKeywords)
        {
            if (this.currentKeywords != queryHeader || firstUserData != currentKeywords)
            {
                firstUserData = currentKeywords;
                this.currentKeywords = queryHeader;
                UpdateIfAllowed();
            }
        }

        /// <summary>
        /// The inverted flag is always restored. The target is taken from the memento only when the
        /// data is not from a file import; otherwise the current target stays.
        /// </summary>
        public override void ConfigureFromMemento(EventModuleHost.EventModuleHostMemento memento, Event owner, bool isFromFileImport)
        {
            if (memento is IconContextActivityQueue e)
            {
                timerMap = e.DisableFile;
                if (!isFromFileImport)
                {
                    ToggleDomain(e.DeleteEmulator, e.FreeProcess);
                }
            }
        }

        /// <summary>
        /// Base settings are applied first; after that the inverted flag and the target come from
        /// the destination args.
        /// </summary>
        public override void ConfigureFromEventArgs(EventModuleSettingsValueEventArgs args, Event owner)
        {
            base.ConfigureFromEventArgs(args, owner);
            if (args is AfvEventDestinationSettingsValueEventArgs e)
            {
                timerMap = e.Inverted;
                ToggleDomain(e.Regularity, e.Regular);
            }
        }

        public override EventModuleHost.EventModuleHostMemento CreateMemento() => new IconContextActivityQueue(m_eventRoutingId, m_parentRoutingId, currentKeywords, firstUserData, timerMap);

        public override EventModuleSettingsValueEventArgs CollateEventArgs() => new AfvEventDestinationSettingsValueEventArgs(m_eventRoutingId, m_parentRoutingId, IsEnabled, CurrentStatusBool, currentKeywords, firstUserData, timerMap);

        /// <summary>
        /// Duplicates keep the enabled state, the status and the inverted flag, but get an
        /// Undefined/0 target, so a copy starts with no function assigned.
        /// </summary>
        public override EventModuleSettingsValueEventArgs CollateEventArgsForDuplication() => new AfvEventDestinationSettingsValueEventArgs(m_eventRoutingId, m_parentRoutingId, IsEnabled, CurrentStatusBool, AssignerRegularity.Undefined, 0, timerMap);

        /// <summary>
        /// Uses forceStatusArgs when given, otherwise CurrentStatus; anything that is not a bool
        /// value is ignored. Example: status true with inverted set sends Off, then Release, to
        /// every control.
        /// </summary>
        protected override void Fire(System.EventArgs forceStatusArgs = null)
        {
            if ((forceStatusArgs ?? CurrentStatus) is BoolValueEventArgs e)
            {
                var flag = e.BoolValue;
                if (timerMap)
                {
                    flag = !flag;
                }

                foreach (var value in nodeLength.Values)
                {
                    ((AssignableControl)value).Send(flag ? SwitchValueEventArgs.On : SwitchValueEventArgs.Off);
                    ((AssignableControl)value).Send(SwitchValueEventArgs.Release);
                }
            }
        }
    }
}
