/*
 * Tracks, for one screen, which layer and bank window is shown and which path is selected, and
 * from these drives the SpillEnabled selection function and a row of per-strip reporting
 * functions. Initialise must run first: it creates the spill functions and three controls whose
 * DisplayChanged handlers are the entry points. CreateReportingFunctionsForBank then adds the
 * strip functions and subscribes to bank events. Every handler reads and updates the same shared
 * fields (_layer, _bankBase, _normalRegular, _spillEnabled). Most handlers end in
 * ReportBankStatus, which lights each strip whose layer index is spilled.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.FrontPanel.Shared.Helper
{
    public class SpillManager : Singleton<SpillManager>
    {
        private static readonly SeverityTraceSource ClassTracer = new SeverityTraceSource("SpillManager");
        /// <summary>
        /// Colour given to every per-strip reporting function built in
        /// CreateReportingFunctionsForBank.
        /// </summary>
        private const LedColourType ReportingLedColour = (LedColourType)6;
        public const int DefaultScreenNumber = 1;
        private int _screenNumber;
        /// <summary>
        /// Number of strips in the visible window, used as the upper bound in every window check.
        /// </summary>
        private int _uiBankSize;
        private readonly List<AssignerFunction> _selectionFunctions = new List<AssignerFunction>();
        private string _currentLayerName;
        /// <summary>
        /// Whether the last selected path was a spilled slave, recorded only while spill is on;
        /// SpillEnabledChanged reads it to decide whether to send a deselect.
        /// </summary>
        private bool _lastSpillStatus;
        private int _curBankIndex;
        private SpillingLayer _layer;
        /// <summary>
        /// Layer index of the first visible strip; it stays -1 until the first bank-to-screen
        /// event.
        /// </summary>
        private int _bankBase;
        /// <summary>
        /// The most recently selected path, set in SelectedPathChanged and used for all window
        /// checks.
        /// </summary>
        private RegularAndRegularity _normalRegular;
        private SpillInfoAssignerFunction _spillInfo;
        private AutoEventAssignerControl _selectedDecode;
        private AutoEventAssignerControl _buttonCommonMenuForStripControl;
        private SelectionFunction _spillEnabledFunction;
        private bool _spillEnabled;
        private BankGroupAssigner _bankAssigner;

        public SpillManager()
        {
            _spillEnabled = false;
            _bankBase = -1;
        }

        /// <summary>
        /// Must be called before any other member, because every handler dereferences the functions
        /// and controls created here.
        /// </summary>
        public void Initialise(int screenNumber, int uiBankSize)
        {
            _screenNumber = screenNumber;
            _uiBankSize = uiBankSize;

            _spillInfo = new SpillInfoAssignerFunction(_screenNumber);
            

            _spillEnabledFunction = new SelectionFunction("SpillEnabled", 0, AssignerRegularity.PerConsole, screenNumber, false, true, LedColourType.NotSet);

            var bankToScreenCtrl = new AutoEventAssignerControl("ChanStripSpillManagerBankToScreenCtrl", AssignerRegularity.PerConsole, 0, _screenNumber);
            bankToScreenCtrl.DisplayChanged += BankToScreenChanged;

            _buttonCommonMenuForStripControl = new AutoEventAssignerControl("ChanStripSpillManagerSpillEnabledCtrl", AssignerRegularity.PerConsole, 0, _screenNumber);
            _buttonCommonMenuForStripControl.DisplayChanged += SpillEnabledChanged;

            _selectedDecode = new AutoEventAssignerControl("ChanStripSpillManagerSelectedCtrl", AssignerRegularity.PerConsole, 0, _screenNumber);
            _selectedDecode.DisplayChanged += SelectedPathChanged;

            Assigner.TheAssigner.AssignByName(bankToScreenCtrl, "AssignBankToScreen", AssignerRegularity.PerConsole, 0, _screenNumber, AssignerFunctionLocation.Here);
            Assigner.TheAssigner.Assign(_buttonCommonMenuForStripControl, _spillEnabledFunction);
            Assigner.TheAssigner.AssignByName(_selectedDecode, "MasterSelectedPath", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.Here);
        }

        /// <summary>
        /// Replacing the bank assigner first unsubscribes the old one and clears the list. Passing
        /// null leaves the manager detached with no strip functions. Strip regulars run from 1 to
        /// bankSize, so list position i holds regular i+1. The new functions start input-invalid
        /// and are first written on the next bank, layer or screen event.
        /// </summary>
        public void CreateReportingFunctionsForBank(BankGroupAssigner bankGroupAssigner, string functionName, int bankSize)
        {
            if (_bankAssigner != null)
            {
                _bankAssigner.OnBankChanged -= BankChanged;
                _bankAssigner.OnLayerChanged -= BankLayerChanged;
                _selectionFunctions.Clear();
            }

            _bankAssigner = bankGroupAssigner;

            if (_bankAssigner != null)
            {
                _bankAssigner.OnBankChanged += BankChanged;
                _bankAssigner.OnLayerChanged += BankLayerChanged;

                for (int i = 1; i <= bankSize; i++)
                {
                    var selectionFunction = new SelectionFunction(functionName, i, AssignerRegularity.PerStrip, 0, false, false, ReportingLedColour);
                    selectionFunction.SetInputValidity(InputValidity.InputInvalid, true);
                    _selectionFunctions.Add(selectionFunction);
                }
            }
        }

        /// <summary>
        /// List position i maps to layer index i + _bankBase. For example, with _bankBase 16 and 8
        /// functions, indices 16 to 23 are tested. While spill is off or no layer is set, every
        /// strip is reported unselected.
        /// </summary>
        private void ReportBankStatus()
        {
            try
            {
                for (int i = 0; i < _selectionFunctions.Count; i++)
                {
                    var selFunc = _selectionFunctions[i] as SelectionFunction;
                    if (selFunc != null)
                    {
                        bool selected = _spillEnabled && _layer != null && (_layer.IndexIsSpilled(i + _bankBase) || _layer.IndexIsSpilledSlave(i + _bankBase));
                        selFunc.Selected = selected;
                    }
                }
            }
            catch (Exception e)
            {
                ClassTracer.TraceEvent(TraceEventType.Error, 0, $"ReportBankStatus: Encountered exception {e}");
                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                {
                    throw;
                }
            }
        }

        private void BankChanged(int bankIndex)
        {
            ReportBankStatus();
        }

        private void BankLayerChanged(int bankIndex, int index)
        {
            ReportBankStatus();
        }

        /// <summary>
        /// The order matters: the layer and _bankBase must both be updated before IsInSpillWindow
        /// runs, because it uses both.
        /// </summary>
        private void BankToScreenChanged(object sender, ValueEventArgs e)
        {
            LayerPositionValueEventArgs stripArgs = e as LayerPositionValueEventArgs;

            PriroraAssert.Assert(stripArgs != null, "Expected a LayerPositionValueEventArgs");
            if (stripArgs == null)
            {
                return;
            }

            if (_spillEnabled)
            {
                // Toggle off the spill.
                _spillEnabledFunction.Selected = false;
            }


            SetLayer(stripArgs.LayerName);

            _bankBase = stripArgs.LayerIndex;

            if (_layer != null)
            {
                SetSpillInputValidity(IsInSpillWindow(_normalRegular) ? InputValidity.InputValid : InputValidity.InputInvalid);

                ReportBankStatus();
            }
        }

        /// <summary>
        /// When spill turns off and the last selected path was a spilled slave of a non-master
        /// path, selection is first sent back to the spilled path; only then is the spill state
        /// changed.
        /// </summary>
        private void SpillEnabledChanged(object sender, ValueEventArgs e)
        {
            LedValueEventArgs ledValue = e as LedValueEventArgs;
            if (ledValue != null)
            {
                bool spillEnabled = ledValue.LedStatus == LedStatus.On;

                if (!spillEnabled && _lastSpillStatus && _layer != null && _layer.SpilledRegularity != AssignerRegularity.PerMaster)
                {
                    // De-select the slave.
                    _selectedDecode.Send(new RegularityRegularValueEventArgs(_layer.SpilledRegularity, _layer.SpilledRegular));
                }

                SetSpillState(spillEnabled);
                ReportBankStatus();
            }
        }

        /// <summary>
        /// A non-master selection makes spill input valid. Inside the window, the spill state is
        /// resent so it moves to the new path; outside the window, spill is deselected but input
        /// stays valid. A master selection makes spill input invalid, which also deselects it.
        /// </summary>
        private void SelectedPathChanged(object sender, ValueEventArgs e)
        {
            RegularityRegularValueEventArgs regularityValueArgs = e as RegularityRegularValueEventArgs;
            if (regularityValueArgs == null)
            {
                return;
            }

            _normalRegular = new RegularAndRegularity(regularityValueArgs.Regularity, regularityValueArgs.Regular);

            if (_spillEnabled && _layer != null)
            {
                _lastSpillStatus = _layer.PathIsSpilledSlave(_normalRegular);
            }


            bool isInSpillWindow = IsInSpillWindow(_normalRegular);

            if (_normalRegular.Regularity != AssignerRegularity.PerMaster)
            {
                SetSpillInputValidity(InputValidity.InputValid);

                if (isInSpillWindow)
                {
                    SetSpillState(_spillEnabledFunction.Selected, true);
                }
                else
                {
                    _spillEnabledFunction.Selected = false;
                }
            }
            else
            {
                SetSpillInputValidity(InputValidity.InputInvalid);
            }

            ReportBankStatus();
        }

        /// <summary>
        /// Handles changes raised by the spilling layer, and acts only when the change can touch
        /// the visible window. For example, with _bankBase 16 and _uiBankSize 8, bankIndex 20 with
        /// indexInBank 18 or -1 passes, while bankIndex 30 is ignored.
        /// </summary>
        private void SpillLayerChanged(int bankIndex, int indexInBank)
        {
            if (_layer == null)
            {
                return;
            }

            if (bankIndex <= _bankBase + _uiBankSize && (_bankBase <= indexInBank || indexInBank == -1))
            {
                if (IsInSpillWindow(_normalRegular))
                {
                    SetSpillInputValidity(InputValidity.InputValid);
                    SetSpillState(_spillEnabledFunction.Selected, true);
                }
                else
                {
                    if (_spillEnabledFunction.Selected)
                    {
                        _spillEnabledFunction.Selected = false;
                    }

                    SetSpillInputValidity(InputValidity.InputInvalid);
                }

                ReportBankStatus();
            }
        }

        /// <summary>
        /// Converts the path's layer index into a window-relative position. For example, with
        /// _bankBase 16 and _uiBankSize 8, index 19 gives 3 (inside) and index 24 gives 8
        /// (outside).
        /// </summary>
        private bool IsInSpillWindow(RegularAndRegularity normalRegular)
        {
            if (_layer == null)
            {
                return false;
            }

            int channelIndex = _layer.IndexOfRegular(_bankBase, normalRegular.Regular, normalRegular.Regularity) - _bankBase;

            return channelIndex >= 0 && channelIndex < _uiBankSize;
        }

        /// <summary>
        /// Does nothing unless the state changes or forceSend is set. The layer is spilled at
        /// _bankBase + channelIndex only when spill is on and the path is in the window, and at -1
        /// otherwise; the displays get the same position.
        /// </summary>
        private void SetSpillState(bool spillOn, bool forceSend = false)
        {
            if (_spillEnabled != spillOn || forceSend)
            {
                _spillEnabled = spillOn;

                int channelIndex = _layer != null ? _layer.IndexOfRegular(_bankBase, _normalRegular.Regular, _normalRegular.Regularity) - _bankBase : -1;

                bool isInSpillWindow = channelIndex >= 0 && channelIndex < _uiBankSize;

                LayerPositionValueEventArgs eventArgs = _spillEnabled && isInSpillWindow ? new LayerPositionValueEventArgs(_currentLayerName, _bankBase + channelIndex) : new LayerPositionValueEventArgs(_currentLayerName, -1);

                if (_layer != null)
                {
                    _layer.Spill(eventArgs.LayerIndex);
                }

                _spillInfo.SendToDisplays(eventArgs);
            }
        }

        /// <summary>
        /// Marking input invalid also clears a selected spill, so an invalid button is never left
        /// selected.
        /// </summary>
        private void SetSpillInputValidity(InputValidity validitySetting)
        {
            if (validitySetting == InputValidity.InputInvalid && _spillEnabledFunction.Selected)
            {
                _spillEnabledFunction.Selected = false;
            }

            _spillEnabledFunction.SetInputValidity(validitySetting, true);
        }

        /// <summary>
        /// A repeated layer name returns early, so the current SpillingLayer is not rebuilt.
        /// Otherwise the old layer is unsubscribed and disposed before its replacement is created.
        /// An unknown name leaves both _layer and the name null, which turns off every
        /// layer-dependent check.
        /// </summary>
        private void SetLayer(string layerName)
        {
            if (_currentLayerName == layerName)
            {
                return;
            }

            if (_layer != null)
            {
                _layer.OnLayerChanged -= SpillLayerChanged;
                ((IDisposable)_layer).Dispose();
            }

            var pathLayer = Singleton<PathLockLayerManager>.Instance.GetPathLockedLayer(layerName);

            if (pathLayer != null)
            {
                _layer = new SpillingLayer(pathLayer);
                _currentLayerName = layerName;
                _layer.OnLayerChanged += SpillLayerChanged;
            }
            else
            {
                _layer = null;
                _currentLayerName = null;
                ClassTracer.TraceEvent(TraceEventType.Error, 0, "SpillManager - unknown layer {0}", layerName);
            }
        }
    }
}
