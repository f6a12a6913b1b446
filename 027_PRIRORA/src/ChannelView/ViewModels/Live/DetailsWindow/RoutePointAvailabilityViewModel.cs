using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using System.Collections.Generic;


namespace ChannelView.ViewModels.Live.DetailsWindow
{
    /// <summary>
    /// This class describes the available signals of a Route.
    /// It describes all the signals which can be present in some kind of Route.
    /// Individual kinds of Route (A, B, Default, ..., Record) will present their own
    /// subset ot the signals described by this class.
    /// Presence means that an availability-of-signal LED is present,
    /// and that certain binding commands will also be available (e.g. +A, +B).
    /// </summary>
    public sealed class RoutePointAvailabilityViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        public RoutePointAvailabilityViewModel()
        {
            // Each child is created here and registered with the container in one step, so every
            // property below is non-null after construction.
            AddChildren(new[]
            {
                InputA = new LedAssignerControlViewModel(),
                InputB = new LedAssignerControlViewModel(),
                DefaultInput = new LedAssignerControlViewModel(),
                Output = new LedAssignerControlViewModel(),
                CompressorKey = new LedAssignerControlViewModel(),
                GateKey = new LedAssignerControlViewModel(),
                ExternalInputs = new LedAssignerControlViewModel(),
                InsertASend = new LedAssignerControlViewModel(),
                InsertBSend = new LedAssignerControlViewModel(),
                InsertAReturn = new LedAssignerControlViewModel(),
                InsertBReturn = new LedAssignerControlViewModel(),
                Record = new LedAssignerControlViewModel(),
            });
        }

        #region Children
        /// <summary>
        /// The properties hold the LED controls created in the constructor and are only set there.
        /// </summary>
        public LedAssignerControlViewModel InputA { get; private set; }

        public LedAssignerControlViewModel InputB { get; private set; }

        public LedAssignerControlViewModel DefaultInput { get; private set; }

        public LedAssignerControlViewModel Output { get; private set; }

        public LedAssignerControlViewModel CompressorKey { get; private set; }

        public LedAssignerControlViewModel GateKey { get; private set; }

        public LedAssignerControlViewModel ExternalInputs { get; private set; }

        public LedAssignerControlViewModel InsertASend { get; private set; }

        public LedAssignerControlViewModel InsertAReturn { get; private set; }

        public LedAssignerControlViewModel InsertBSend { get; private set; }

        public LedAssignerControlViewModel InsertBReturn { get; private set; }

        /// <summary>
        /// The availability (indexed by ChIn) of the record route TO a Strip.
        /// </summary>
        public LedAssignerControlViewModel Record { get; private set; }
        #endregion


        #region Loading
        /// <summary>
        /// Used to build the control dictionaries of the present object and all its children.
        /// </summary>
        public void LoadInScope(AssignerScope assignerScope)
        {
            // Each child is bound to the assigner control whose name is given here; the names must
            // match the controls exposed by the scope, and each child appears exactly once as a
            // dictionary key.
            assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
            {
                { InputA, "RouteInputA" },
                { InputB, "RouteInputB" },
                { DefaultInput, "RouteDefaultInput" },
                { Output, "RouteOutput" },
                { CompressorKey, "RouteCompKey" },
                { GateKey, "RouteGateKey" },
                { ExternalInputs, "RouteExternalInputs" },
                { InsertASend, "RouteInsertASend" },
                { InsertBSend, "RouteInsertBSend" },
                { InsertAReturn, "RouteInsertAReturn" },
                { InsertBReturn, "RouteInsertBReturn" },
                { Record, "RouteRecord" }
            });
        }
        #endregion
    }
}
