using System;
using System.Collections.Generic;
using System.Linq;

using System.Diagnostics;

using PRIRORA.AudioServer;
using PRIRORA.AudioServer.SystemCapabilities;

using PRIRORA.AssignerLib;

using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace AudioServer
{
    /// <summary>
    /// A class representing a function board switch that changes the active hardware model in an 
    /// audio system.
    /// </summary>
    internal class NodeTable : TriggerSwitchAssignerFunction
    {
        #region Member Fields

        private readonly SystemModel managerList;   // The system model holding the current hardware model
        private readonly HashSet<Model> sessionSet;    // The list of models compatable with this model switch
        private readonly List<HashSet<Model>> @lock;     // The nested list of model which are potentially compatable with this mode switch
        #endregion

        #region Construction
        /// <summary>
        /// The system model must not be null, since its ModelChanged event is subscribed here and
        /// its CurrentModel is read straight away.
        /// </summary>
        public NodeTable(FunctionId queryHeader, string[] currentKeywords, SystemModel firstUserData, HashSet<Model> timerMap, List<HashSet<Model>> nodeLength)
            : base(queryHeader, null, null, null, LedColourType.None)
        {
            base.AddLegends(currentKeywords);

            managerList = firstUserData;
            sessionSet = timerMap;
            @lock = nodeLength;

            // Subscribing keeps the light and enabled state in step with model changes made
            // anywhere, including this switch's own SetModel call.
            managerList.ModelChanged += BatchBuildPage;

            // Both updates run once here so the switch shows the right state before any model
            // change is raised.
            ViewAddin();
            DisableComponent();
        }

        #endregion

        private static readonly SeverityTraceSource parentReason = new SeverityTraceSource("ModelDimensionSwitchFunction", SourceLevels.Information);
        protected override void TriggerInput()
        {
            // A null result means no model to move to, and pressing then leaves the system model
            // unchanged.
            Model? keyRate = FunctionConverter.ConnectEmulator(managerList.CurrentModel, 
                sessionSet, @lock);

            if (keyRate is not null)
            {
                parentReason.TraceEvent(TraceEventType.Information, 0, "Model dimension change function {0} setting system model to {1}.", Id.Name, keyRate);
                // Setting the model raises ModelChanged, which refreshes this switch through
                // BatchBuildPage.
                managerList.SetModel(keyRate.Value);
            }
        }

        #region Update Functions

        public void ViewAddin()
        {
            Model serialType = managerList.CurrentModel;

            // Light the switch when the current hardware model is one of its models
            SendToDisplays(sessionSet.Contains(serialType) ? LedValueEventArgs.On : LedValueEventArgs.Off);
        }

        public void DisableComponent()
        {
            // The switch is enabled only when the converter reports that the current model can be
            // changed using this switch's model sets.
            InputValidity lineLevel = FunctionConverter.FreeCondition(managerList.CurrentModel, sessionSet, @lock) ? InputValidity.Active : InputValidity.Disabled;

            // Set the input validity of the switch depending on wheter it can change models or not
            SetInputValidity(lineLevel, true);
        }

        #endregion

        #region Event Handlers
        /// <summary>
        /// Both sender and arguments are ignored; the current model is re-read from the system
        /// model each time.
        /// </summary>
        private void BatchBuildPage(object? queryHeader, EventArgs? currentKeywords)
        {           
            ViewAddin();
            DisableComponent();
        }
        #endregion
    }
}
