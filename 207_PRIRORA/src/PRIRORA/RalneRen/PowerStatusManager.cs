using System;
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.RalneRen.SettingsViewer;
using PRIRORA.UtilsLib;

namespace PRIRORA.RalneRen
{
    /// <summary>
    /// Manages the power status for the console:
    /// given the physical model, this will set the validity of each
    /// power supply unit status according to the number of valid power supply units
    /// </summary>
    public class PowerStatusManager
    {
        /// <summary>
        /// default trace source
        /// </summary>
        protected static readonly SeverityTraceSource s_trace = new SeverityTraceSource("PowerStatusManager", SourceLevels.Information);

        /// <summary>
        /// number of Power supply unit statuses available
        /// </summary>
        protected const int NumPsuStatuses = 2;

        /// <summary>
        /// The power supply unit status assigners
        /// </summary>
        protected IReadOnlyList<PsuStatusAssignerFunction> PsuStatusAssignerFunctions
        {
            get { return _mPsuStatusAssignerFunctions; }
        }
        /// <summary>
        /// Exactly NumPsuStatuses assigners are created in the constructor; index i in this list is
        /// PSU i.
        /// </summary>
        private readonly List<PsuStatusAssignerFunction> _mPsuStatusAssignerFunctions = new List<PsuStatusAssignerFunction>(NumPsuStatuses);
        private readonly Dictionary<PhysicalModel, int> _numValidPsuStatusesByModel;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="allowPsuStatusSwitchInput">
        /// Whether or not to allow input to switch PSU status (used for demoing via console switches)
        /// </param>
        /// <param name="numValidPsuStatusesByModel">
        /// Dictionary containing the number of valid power supplies for each system model
        /// </param>
        public PowerStatusManager(bool allowPsuStatusSwitchInput = false,  Dictionary<PhysicalModel, int> numValidPsuStatusesByModel = null)
        {
            // With no map, every model falls back to NumPsuStatuses valid PSUs in
            // GetNumActivePsus.
            _numValidPsuStatusesByModel = numValidPsuStatusesByModel == null
                ? new Dictionary<PhysicalModel, int>()
                : numValidPsuStatusesByModel;
            // build all the PSU status assigner functions
            for (var i = 0; i < NumPsuStatuses; i++)
            {
                _mPsuStatusAssignerFunctions.Add(new PsuStatusAssignerFunction("PsuPowerStatus", AssignerRegularity.Fixed, 0, i, allowPsuStatusSwitchInput));
            }

            // Subscribe before the first manual call so no model change is missed; the physical
            // model viewer must already exist, or this dereference fails.
            PhysicalModelSettingViewer.TheSettingsViewer.CurrentPhysicalModelViewer.ValueChanged += OnPhysicalModelChanged;
            // Applies the current model once at start, because the event only fires on later
            // changes.
            OnPhysicalModelChanged(this, EventArgs.Empty);

        }

        private int GetNumActivePsus(PhysicalModel physicalModel)
        {
            int psusForModel;
            // A model missing from the map counts as having all PSUs valid.
            if (!_numValidPsuStatusesByModel.TryGetValue(physicalModel, out psusForModel))
            {
                psusForModel = NumPsuStatuses;
            }
            // A map value above 2 would be a setup error; the loop below still only touches two
            // PSUs.
            PriroraAssert.Assert(psusForModel <= NumPsuStatuses, "Number of active PSUs exceeds number or supported PSUs");
            return psusForModel;
        }

        private void OnPhysicalModelChanged(object sender, EventArgs e)
        {
            var numActivePsus = GetNumActivePsus(PhysicalModelSettingViewer.TheSettingsViewer.CurrentPhysicalModelViewer.GetValue());
            for (var psu = 0; psu < NumPsuStatuses; psu++)
            {
                // The first numActivePsus PSUs are valid and the rest invalid, e.g. 1 active gives
                // PSU 0 valid and PSU 1 invalid.
                _mPsuStatusAssignerFunctions[psu].SetPsuValidity(psu < numActivePsus);
            }
        }
    }
}
