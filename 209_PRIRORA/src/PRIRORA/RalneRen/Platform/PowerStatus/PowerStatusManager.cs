/*
 * Tracks which power-supply status functions apply to the current physical model. The constructor
 * builds one PsuStatusAssignerFunction per supply index (0 and 1), all named "PsuPowerStatus" at
 * per-console regular 0. It then subscribes to the current physical-model setting and runs the
 * handler once. On each model change the handler looks up how many supplies the model has, marks
 * indices below that count valid and marks the rest invalid. Subclasses reach the functions
 * through PsuStatusAssignerFunctions.
 */
#region

using System;
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.RalneRen.Platform.SettingsViewer;
using PRIRORA.UtilsLib;

#endregion

namespace PRIRORA.RalneRen.Platform.PowerStatus
{
    public class PowerStatusManager
    {
        #region public members

        public PowerStatusManager(bool allowPsuStatusSwitchInput = false, Dictionary<PhysicalModel, int> numValidPsuStatusesByModel = null)
        {
            // A null map means every model falls back to NumPsuStatuses valid supplies.
            m_numValidPsuStatusesByModel = numValidPsuStatusesByModel ?? new Dictionary<PhysicalModel, int>();
            // Create status assigner functions and set their initial validity
            for (int psuStatus = 0;
                 psuStatus < NumPsuStatuses;
                 ++psuStatus)
            {
                m_psuStatusAssignerFunctions.Add(new PsuStatusAssignerFunction(
                                         "PsuPowerStatus",
                                         AssignerRegularity.PerConsole,
                                         0,
                                         psuStatus,
                                         allowPsuStatusSwitchInput));
            }

            PhysicalModelSettingViewer.TheSettingsViewer.CurrentPhysicalModelViewer.ValueChanged +=
                OnPhysicalModelChanged;
            // Called directly so validity matches the model at startup, not only after the first
            // change. The list must already be filled because the handler indexes it.
            OnPhysicalModelChanged(this, EventArgs.Empty);
        }

        #endregion
        #region protected members

        protected static readonly SeverityTraceSource
            // ReSharper disable once InconsistentNaming
            s_trace = new SeverityTraceSource("PowerStatusManager", SourceLevels.Information);

        protected const int NumPsuStatuses = 2;

        protected IReadOnlyList<PsuStatusAssignerFunction> PsuStatusAssignerFunctions => m_psuStatusAssignerFunctions;
        #endregion
        #region private members

        private int GetNumValidPsuStatuses(PhysicalModel physicalModel)
        {
            // Models missing from the map get all supplies, so a map holding one model with value
            // 1 leaves every other model at 2.
            if (!m_numValidPsuStatusesByModel.TryGetValue(physicalModel, out var numValidPsuStatuses))
            {
                numValidPsuStatuses = NumPsuStatuses;
            }
            PriroraAssert.Assert(numValidPsuStatuses <= NumPsuStatuses, "Number of active PSUs exceeds number or supported PSUs");
            return numValidPsuStatuses;
        }

        private void OnPhysicalModelChanged(object sender, EventArgs e)
        {
            var numValidPsuStatuses = GetNumValidPsuStatuses(PhysicalModelSettingViewer.TheSettingsViewer.CurrentPhysicalModelViewer.GetValue());

            for (var psuNum = 0;
                 psuNum < NumPsuStatuses;
                 ++psuNum)
            {
                // With a count of 1, supply 0 is valid and supply 1 invalid; a count of 0
                // invalidates both.
                m_psuStatusAssignerFunctions[psuNum].SetPsuValidity(psuNum < numValidPsuStatuses);
            }
        }

        private readonly Dictionary<PhysicalModel, int> m_numValidPsuStatusesByModel;
        private readonly List<PsuStatusAssignerFunction> m_psuStatusAssignerFunctions = new List<PsuStatusAssignerFunction>(NumPsuStatuses);
        #endregion
    }
}
