/*
 * Drives assigner functions from boolean events. Build assigns one EventAssignerControl per target
 * function id and keeps them in managerList keyed by that id. The target is either the configured
 * id alone or, when the ignore-regular flag is set, one copy for each regular of its regularity.
 * Fire maps the incoming bool through the configured FunctionDestinationOption to a press cycle,
 * an On or an Off, and sends it to every control in the list. Both configuration paths store four
 * settings and rebuild at once, and UpdateData supplies PressRelease for older data whose option
 * is Unknown.
 */
using System.Linq;
using ProtoBuf;
using PRIRORA.AssignerLib;
using PRIRORA.EventManagement;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;

using System;
using System.Collections.Generic;

namespace EventManagement
{
    /// <summary>
	/// Fires an id via assigner functions when this destination receives a boolean value
	/// that satisfies the comparison criteria specified in the configuration of this
	/// destination.
	/// </summary>
    class DiskFactoryActivityService : EventDestinationHost
    {
        #region Constants

        /// <summary>
        /// Prefix for control names; Build appends the regular number, so regular 2 gives
        /// "FunctionEventDestinationHost2".
        /// </summary>
        private const string categoryHeader = "FunctionEventDestinationHost";

        #endregion // Constants

        #region Member Variables (Protected)

        /// <summary>
        /// One control per assigned function id, filled by Build and emptied by Destroy; keys must
        /// be distinct because Dictionary.Add throws on a duplicate.
        /// </summary>
        protected Dictionary<NetworkFunctionId, EventAssignerControl> managerList =
            new Dictionary<NetworkFunctionId, EventAssignerControl>();
        /// <summary>
        /// Target function; a null id, a Main regularity or a NotSpecified location makes Build
        /// assign nothing.
        /// </summary>
        protected NetworkFunctionId propStoreCollection;
        /// <summary>
        /// Display name; it is only stored and passed back through the memento and event args, and
        /// Build and Fire do not read it.
        /// </summary>
        protected string rootWindow;
        /// <summary>
        /// Chooses how Fire turns a boolean into switch values; it defaults to IlluminatedIfOn.
        /// </summary>
        protected FunctionDestinationOption timerCollection =
            FunctionDestinationOption.IlluminatedIfOn;
        /// <summary>
        /// When true, Build targets every regular of the function's regularity instead of only its
        /// own regular.
        /// </summary>
        protected bool valuesCount = false;

        #endregion // Member Variables (Protected)

        #region Constructors

        public DiskFactoryActivityService(int categoryHeader, int containerInstance)
			: base(categoryHeader, containerInstance)
        {
        }

        #endregion // Constructors

        #region EventDestinationHost Methods

        public override void Build()
        {
            // Releases controls from a previous build first; without this, managerList.Add would
            // throw for an id that is already present.
            Destroy();

            base.Build();

            // Only a specific, non-Main function with a known location can be assigned; otherwise
            // the list stays empty and Fire sends nothing.
            if (propStoreCollection != null &&
                propStoreCollection.Regularity != AssignerRegularity.Main &&
                propStoreCollection.Location != AssignerFunctionLocation.NotSpecified)
            {
                int defaultRegular = propStoreCollection.Regular;
                // For example, with the flag off and Regular 3 this yields just {3}; with it on,
                // it yields whatever AllRegulars returns for the regularity.
                IEnumerable<int> regulars = (!valuesCount)
                    ? new[] { defaultRegular }
                    : AssignerRegularityHelper.AllRegulars(propStoreCollection.Regularity);

                foreach (int regular in regulars)
                {
                    // With the flag off the configured id itself is used; otherwise a copy that
                    // differs only in Regular is built for each regular.
                    NetworkFunctionId myControlId = (!valuesCount)
                        ? propStoreCollection
                        : new NetworkFunctionId(propStoreCollection.Name,
                                propStoreCollection.Regularity,
                                regular,
                                propStoreCollection.Index,
                                propStoreCollection.Location);
                    // Each control is named from the prefix plus its regular, and carries Both
                    // regularity and this event's routing ids.
                    EventAssignerControl assigner = new EventAssignerControl(
                        new ControlId(categoryHeader + regular, AssignerRegularity.Both,
                            m_eventRoutingId, m_parentRoutingId));
                    // Binds the control to the function at the configured location before it is
                    // recorded in the list.
                    Assigner.TheAssigner.AssignById(assigner,
                        myControlId, propStoreCollection.Location);
                    managerList.Add(myControlId, assigner);
                }
            }
        }

        public override void Destroy()
        {
            // PrepareForDestroy is called on each control before the list is cleared, so no
            // assigned control is dropped without it.
            foreach (EventAssignerControl assigner in managerList.Values)
            {
                assigner.PrepareForDestroy();
            }
            managerList.Clear();

            base.Destroy();
        }

        #endregion // EventDestinationHost Methods

        #region EventDestinationHost Interface Methods

        protected override void Fire()
        {
            // Non-boolean status values are ignored.
            if (CurrentStatus is BoolValueEventArgs)
            {
                bool value = (CurrentStatus as BoolValueEventArgs).BoolValue;
                // PressRelease, On and Off act only on true and ignore false; the two Illuminated
                // options act on both values, and IlluminatedIfOff inverts the value, so false
                // sends On and true sends Off.
                switch (timerCollection)
                {
                    case FunctionDestinationOption.PressRelease:
                        if (value)
                        {
                            AttachOutline();
                        }
                        break;
                    case FunctionDestinationOption.On:
                        if (value)
                        {
                            FormatToolbox();
                        }
                        break;
                    case FunctionDestinationOption.Off:
                        if (value)
                        {
                            SearchPath();
                        }
                        break;
                    case FunctionDestinationOption.IlluminatedIfOn:
                        UncheckDevice(value);
                        break;
                    case FunctionDestinationOption.IlluminatedIfOff:
                        UncheckDevice(!value);
                        break;
                }
            }
        }

        public override void ConfigureFromMemento(EventModuleHost.EventModuleHostMemento memento,
            Event owner)
        {
			// Only a MethodCollectionActivityService memento is applied, and applying one triggers
			// an immediate rebuild so the assignments match the new function id.
			MethodCollectionActivityService castedMemento =
				memento as MethodCollectionActivityService;
			
            if (castedMemento != null)
            {
                propStoreCollection = castedMemento.ListPartition;
                rootWindow = castedMemento.DeployLine;
                timerCollection = castedMemento.UnregisterPath;
                valuesCount = castedMemento.DeployActivator;

                Build();
            }
        }

        public override void ConfigureFromEventArgs(
            EventModuleSettingsValueEventArgs args, Event owner)
        {
			FunctionEventDestinationSettingsValueEventArgs castedArgs =
				args as FunctionEventDestinationSettingsValueEventArgs;
			
            if (castedArgs != null)
            {
                propStoreCollection = castedArgs.FunctionId;
                rootWindow = castedArgs.DisplayName;
                timerCollection = castedArgs.Option;
                valuesCount = castedArgs.IgnoreRegular;

                Build();
            }
        }

        public override EventModuleHost.EventModuleHostMemento CreateMemento()
        {
            // The memento constructor splits the function id into its separate parts.
            return new MethodCollectionActivityService(m_eventRoutingId, m_parentRoutingId,
                propStoreCollection, rootWindow, timerCollection, valuesCount);
        }

        public override EventModuleSettingsValueEventArgs CollateEventArgs()
        {
            return new FunctionEventDestinationSettingsValueEventArgs(
                m_eventRoutingId, m_parentRoutingId, propStoreCollection,
                rootWindow, timerCollection, valuesCount);
        }

        #endregion // EventDestinationHost Interface Methods

        #region Methods

        private void AttachOutline()
		{
			// Sends PrePress, Press and Release in that order to each control, giving one full
			// press cycle per true value.
			foreach (KeyValuePair<NetworkFunctionId, EventAssignerControl> pair
				in managerList)
			{
                pair.Value.Send(SwitchValueEventArgs.PrePress);
				pair.Value.Send(SwitchValueEventArgs.Press);
				pair.Value.Send(SwitchValueEventArgs.Release);
			}
		}
        
		private void FormatToolbox()
		{
			foreach (KeyValuePair<NetworkFunctionId, EventAssignerControl> pair
				in managerList)
			{
				pair.Value.Send(SwitchValueEventArgs.On);
			}
		}
        
		private void SearchPath()
		{
			foreach (KeyValuePair<NetworkFunctionId, EventAssignerControl> pair
				in managerList)
			{
				pair.Value.Send(SwitchValueEventArgs.Off);
			}
		}
		
        /// <summary>
        /// True sends On to every control and false sends Off.
        /// </summary>
        private void UncheckDevice(bool connection) {
			if (connection) {
				FormatToolbox();
			} else {
				SearchPath();
			}
		}

        #endregion // Methods

        #region Event Management Version Control

        public override void UpdateData(int oldMajorVersion, int oldMinorVersion)
        {
            // Data from version 1.1 or older whose option is Unknown is treated as PressRelease;
            // for example, 0.x and 1.1 match, while 1.2 and 2.0 do not.
            if ((oldMajorVersion < 1 || (oldMajorVersion == 1 && oldMinorVersion <= 1)) &&
                timerCollection == FunctionDestinationOption.Unknown)
            {
                timerCollection = FunctionDestinationOption.PressRelease;
            }
        }

        #endregion // Event Management Version Control

        #region MethodCollectionActivityService

        /// <summary>
        /// Protobuf form of the settings; the function id is stored as five separate members, 1 to
        /// 5, and ListPartition rebuilds it from them.
        /// </summary>
        [ProtoContract]
        public class MethodCollectionActivityService : EventDestinationHostMemento
        {
            [ProtoMember(1)]
            private readonly string currentUserData;
            [ProtoMember(2)]
            private readonly AssignerRegularity namesToken;
            [ProtoMember(3)]
            private readonly int colorDisposed;
            [ProtoMember(4)]
            private readonly int containerPosition;
            [ProtoMember(5)]
            private readonly AssignerFunctionLocation userDataCollection;
            [ProtoMember(6)]
            private readonly string fontPosition;
            [ProtoMember(7)]
            private readonly FunctionDestinationOption queryDisposed;
            [ProtoMember(8)]
            private readonly bool lastVersion;

            public MethodCollectionActivityService()
            {
            }

            public MethodCollectionActivityService(int categoryHeader, int containerInstance,
                NetworkFunctionId logCount, string versionAvailable,
                FunctionDestinationOption managerList, bool dataInitialized)
                : base(categoryHeader, containerInstance)
            {
                // A null function id is stored as a null name with default parts, and
                // ListPartition turns a null name back into a null id.
                currentUserData = (logCount == null) ? null : logCount.Name;
                namesToken = (logCount == null) ? AssignerRegularity.Main : logCount.Regularity;
                colorDisposed = (logCount == null) ? 0 : logCount.Regular;
                containerPosition = (logCount == null) ? 0 : logCount.Index;
                userDataCollection = (logCount == null) ? AssignerFunctionLocation.NotSpecified : logCount.Location;
                fontPosition = versionAvailable;
                queryDisposed = managerList;
                lastVersion = dataInitialized;
            }

            public NetworkFunctionId ListPartition
            {
                get
                {
                    // Each read builds a new NetworkFunctionId from the stored parts.
                    return (currentUserData == null) ? null :
                        new NetworkFunctionId(currentUserData, namesToken, colorDisposed,
                            containerPosition, userDataCollection);
                }
            }

            public string DeployLine
            {
                get { return fontPosition; }
            }

            public FunctionDestinationOption UnregisterPath
            {
                get { return queryDisposed; }
            }

            public bool DeployActivator
            {
                get { return lastVersion; }
            }
        }

        #endregion // MethodCollectionActivityService
    }
}
