/*
 * Drives the controls of one bank slot on a page: an LED colour, a name display, a "Call" key and
 * a swap-bank control, all built for FMatrix at the given page number and slot index. Key presses
 * are passed on to the shared EditorDictionary, tagged with this slot's index. The constructor
 * ends in ChangeMethod, so every slot starts with the idle look until FindDockingPane sets the
 * loaded look.
 */
using System;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace GraphicsAssigner {
	class PaneContext {
		public PaneContext(EditorDictionary contextHandlers, int pageNum, int gpIndex) {
			_mContextHandlers = contextHandlers;
			_gpIndex = gpIndex;

			_bankColour = new ReadonlyLedAssignerFunction(
				"BankColor", AssignerRegularity.FMatrix, pageNum, gpIndex,
				LedStatus.FadeFlashConnected);
			_bankName = new StringDisplayAssignerFunction(
				"BankName", AssignerRegularity.FMatrix, pageNum, gpIndex);
			_bankCall = new ImageEditor(
				"BankCall",
				pageNum, AssignerRegularity.FMatrix,
				gpIndex, false, false, LedColourType.Off);
			_bankCall.AddLegend("Call");
			_bankCall.messageMap += OnBankCall;
			_swapBank = new DiskStack(
				"AssignSwapBank",
				AssignerRegularity.FMatrix, pageNum, gpIndex);
			_swapBank.IncreaseForm = OnSwapBank;
			_swapBank.SortTemplate = OnSwapBankRestore;

			ChangeMethod(false);
		}

		/// <summary>
		/// These display values hold no per-slot data, so one static instance of each serves every
		/// PaneContext.
		/// </summary>
		private static readonly ValueEventArgs BackgroundBankInUse =
			new InverseLcdBitmapDisplayValueEventArgs(true);

		private static readonly ValueEventArgs BackgroundBankNoUse =
			new InverseLcdBitmapDisplayValueEventArgs(false);

		private static readonly ValueEventArgs SwapBankActive =
			new LedValueEventArgs(LedStatus.Ramp, LedColourType.AmberFull,
			                      LedColourType.Off);

		private static readonly ValueEventArgs BankIdle =
			new LedValueEventArgs(LedStatus.FadeFlashConnected, LedColourType.Off, LedColourType.Off);

		private readonly int _gpIndex;
		private readonly ReadonlyLedAssignerFunction _bankColour;
		private readonly StringDisplayAssignerFunction _bankName;
		private readonly ImageEditor _bankCall;
		private readonly DiskStack _swapBank;
		private bool _bankInUse;
		private readonly EditorDictionary _mContextHandlers;


		/// <summary>
		/// Sends to the name display only when the flag actually changes; since _bankInUse starts
		/// false, a first call with false sends nothing.
		/// </summary>
		internal void DisableNode(bool inUse) {
			if (_bankInUse != inUse) {
				_bankInUse = inUse;
				_bankName.SendToDisplays(_bankInUse ? BackgroundBankInUse : BackgroundBankNoUse);
			}
		}

		/// <summary>
		/// Call when no call is loaded
		/// </summary>
		/// <param name="refresh"></param>
		public void ChangeMethod(bool refresh) {
			_bankColour.SetOutputValidity(OutputValidity.Valid, true);
			_bankColour.SendToDisplays(BankIdle);
			_bankCall.SetOutputValidity(OutputValidity.Valid, true);
			_bankCall.SetInputValidity(InputValidity.Valid, true);
			_bankName.SendToDisplays(new TextValueEventArgs(String.Empty));
			// The swap-bank control stays invalid while no call is loaded.
			_swapBank.SetValidity(false);
		}

		/// <summary>
		/// Call when call is loaded, whether or not matrix is yet registered.
		/// </summary>
		public void FindDockingPane(LedColourType edgeColour, string pageText, bool forw) {
			_bankColour.SetOutputValidity(OutputValidity.PathFound, true);
			_bankColour.SendToDisplays(new LedValueEventArgs(LedStatus.Connected, edgeColour,
			                                                                      LedColourType.Off));
			_bankCall.SetOutputValidity(OutputValidity.PathFound, true);
			_bankCall.SetInputValidity(InputValidity.PathFound, true);
			_bankName.SendToDisplays(new TextValueEventArgs(pageText));
			// Swap bank becomes valid only when forw is false.
			_swapBank.SetValidity(!forw);
		}

		public void CleanTextFile(bool listDialog) {
			_bankCall.ListDialog = listDialog;
		}

		/// <summary>
		/// Returns true for both values of pressed, so a press and a release each forward this
		/// slot's index.
		/// </summary>
		private bool OnBankCall(ImageEditor sender, bool pressed) {
			_mContextHandlers.ReplacePage(_gpIndex);
			return true;
		}

		/// <summary>
		/// The branch depends on HideMemory for this slot: true calls SearchPath with no index,
		/// false passes the index to ExtractPartition. The amber ramp LED is sent in both cases.
		/// </summary>
		private void OnSwapBank() {
			if (_mContextHandlers.HideMemory(_gpIndex)) {
				_mContextHandlers.SearchPath();
			} else {
				_mContextHandlers.ExtractPartition(_gpIndex);
			}
			_swapBank.SendToDisplays(SwapBankActive);
		}

		private void OnSwapBankRestore() {
			_mContextHandlers.ShowDockingPane();
		}
	}
}
