/*
 * Tracks which audio processing pack the console is running and keeps it within what the current
 * system model has installed and, when connected to a DSP, what the licence allows. The
 * constructor builds the per-family pack lists, exposes the pack as an assignable enum with one
 * switch per pack, listens for licence data and model changes, and then picks the highest usable
 * pack. Every pack change goes through ChangePack, which updates displays, raises
 * CurrentPackChanged, recomputes DspConnectionPermitted and can clear the showfile. Two console
 * commands let an operator inspect the state and re-apply licences.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.AudioEngineLib;
using PRIRORA.CmdInterp;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.Severity;
using PRIRORA.TempestUtils;
using PRIRORA.UtilsLib;
using EnumValueEventArgs = PRIRORA.NetworkTypes.EnumValueEventArgs<PRIRORA.NetworkTypes.AudioProcessingPack>;
using AudioProcessingPack = PRIRORA.NetworkTypes.AudioProcessingPack;

namespace PRIRORA.AudioServer.SystemCapabilities {
	public class SystemAudioProcessingPack : Singleton<SystemAudioProcessingPack>, IGrantsDspConnectionPermission {
		/// <summary>
		/// Live-family builds log only errors; other families also log information messages.
		/// </summary>
		private static readonly SeverityTraceSource Log = new SeverityTraceSource(nameof(SystemAudioProcessingPack), Options.Options.IsLiveFamily ? SourceLevels.Error : SourceLevels.Information);

		/// <summary>
		/// Gives the legends shown on each pack's switch; a value not listed yields a one-element
		/// array holding an empty string.
		/// </summary>
		private static string[] EnumStrings(AudioProcessingPack pack) {
			switch (pack) {
				case AudioProcessingPack.None: return new[] { "None" };
				case AudioProcessingPack.Pack1: return new[] { "P1", "Pack 1", "Pack 1 - 140" };
				case AudioProcessingPack.Pack2: return new[] { "P2", "Pack 2", "Pack 2 - 256" };
				case AudioProcessingPack.Pack3: return new[] { "P3", "Pack 3", "Pack 3 - 420" };
				case AudioProcessingPack.Pack4: return new[] { "P4", "Pack 4", "Pack 4 - 600" };
				case AudioProcessingPack.Pack5: return new[] { "P5", "Pack 5", "Pack 5 - 800" };
			}
			return new[] { string.Empty };
		}

		private AudioProcessingPack currentPack;

		/// <summary>
		/// Both lists are kept highest pack first with None last, because HighestAvailablePack
		/// returns the first entry that is also installed.
		/// </summary>
		private readonly List<AudioProcessingPack> processingPacksSupported = new List<AudioProcessingPack>();
		/// <summary>
		/// Holds the licensed packs, which SupportedPacks uses whenever a DSP connection is in use;
		/// it holds only None until ApplyPackLicences runs.
		/// </summary>
		private readonly List<AudioProcessingPack> processingPacksAllowed = new List<AudioProcessingPack>();

		/// <summary>
		/// One switch per supported pack, looked up by UpdateValidity to set each switch's
		/// validity.
		/// </summary>
		private readonly Dictionary<AudioProcessingPack, AssignerFunction> processingPackSwitches = new Dictionary<AudioProcessingPack, AssignerFunction>();
		private readonly global::AudioServer.DockingPaneType pack;

		public SystemAudioProcessingPack() {
			if (Options.Options.IsBroadcastFamily) {
				processingPacksAllowed.Add(AudioProcessingPack.None);
				processingPacksSupported.Add(AudioProcessingPack.Pack5);
				processingPacksSupported.Add(AudioProcessingPack.Pack4);
				processingPacksSupported.Add(AudioProcessingPack.Pack3);
				processingPacksSupported.Add(AudioProcessingPack.Pack2);
				processingPacksSupported.Add(AudioProcessingPack.Pack1);
				processingPacksSupported.Add(AudioProcessingPack.None);
			} else if (Options.Options.IsLiveFamily) {
				processingPacksAllowed.Add(AudioProcessingPack.None);
				processingPacksSupported.Add(AudioProcessingPack.None);
			} else {
				processingPacksAllowed.Add(AudioProcessingPack.None);
				processingPacksSupported.Add(AudioProcessingPack.None);
			}
			// Set before the enum function below is built, since CurrentPack is passed to it as
			// its starting value.
			CurrentPack = AudioProcessingPack.None;

			pack = new global::AudioServer.DockingPaneType(nameof(SystemAudioProcessingPack), AssignerRegularity.PerConsole, 0, 0, CurrentPack, processingPacksSupported.ToArray());

			// Creates a switch that selects that pack's value, named after the enum function with
			// the pack's enum name appended.
			foreach (AudioProcessingPack audioProcessingPack in processingPacksSupported) {
				var assignableSwitch = new EnumToSwitch<AudioProcessingPack>(
					enumFunctionName: pack.Name,
					enumFunctionRegularity: pack.Regularity,
					enumFunctionRegular: pack.Regular,
					enumFunctionIndex: pack.Index,

					switchFunctionName: $"{pack.Name}.{Enum.GetName(typeof(AudioProcessingPack), audioProcessingPack)}",
					switchFunctionLegends: EnumStrings(audioProcessingPack),
					enumValue: audioProcessingPack,
					switchFunctionBaseColour: null,
					switchOffValue: null,
					allowSwitchOnOff: true);
				processingPackSwitches.Add(audioProcessingPack, assignableSwitch.SwitchAssignerFunction);
			}

			AutoEventAssignerControl autoEvent = new AutoEventAssignerControl("Automatic", AssignerRegularity.PerAutomatic, 0, 0);
			// Stores the latest licence data for ApplyPackLicences; the as-cast leaves it null if
			// the arguments are of another type.
			autoEvent.DisplayChanged += (o, args) => {
				licenceArguments = args as PRIRORA.NetworkTypes.LicenceManagerArgs.LicensedFeaturesValueEventArgs;
			};
			Assigner.TheAssigner.AssignById(autoEvent, new NetworkFunctionId("LicensedFeatures", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.Here));

			Singleton<SystemModel>.Instance.ModelChanged += SystemModelOnModelChanged;
			// Starting pick never clears the showfile; with a DSP connection only None is allowed
			// at this point, so the pick is None until licences are applied.
			ChangePack(HighestAvailablePack(), false);
			UpdateValidity();
			UpdateDspConnectionPermitted();

			PRIRORA.AudioEngineLib.AudioEngine.Instance.RegisterDspConnectionPermissionGranter(this);

			var interpLevel = new CmdLevel("AudioProcessingPack", "The system's audio processing pack");
			Interp.Instance.AddCmd(interpLevel);
			interpLevel.AddCmd(new Cmd("SHow", "Shows details about the current/licensed/supported audio processing pack(s)", ShowCmd));
			interpLevel.AddCmd(new Cmd("ApplyLicences", "Applies the pack licences - this may change the current processing pack", ApplyLicencesCmd));
		}

		/// <summary>
		/// Unlicensed packs are allowed only when the process does not connect to a DSP.
		/// </summary>
		private static bool AllowUnlicensedPacks => !ProcessUtil.ConnectToDsp;

		public AudioProcessingPack CurrentPack {
			get => currentPack;
			private set => currentPack = value;
		}

		public event Action CurrentPackChanged;

		/// <summary>
		/// Packs the user may choose: every supported pack when unlicensed use is allowed,
		/// otherwise only the licensed ones.
		/// </summary>
		private IEnumerable<AudioProcessingPack> SupportedPacks => AllowUnlicensedPacks ? processingPacksSupported : processingPacksAllowed;
		/// <summary>
		/// Packs the current system model reports as usable; read again on each access, so it
		/// follows model changes.
		/// </summary>
		private IEnumerable<AudioProcessingPack> InstalledPacks => Singleton<SystemModel>.Instance.CurrentModel.GetSupportedAudioProcessingPacks();

		public bool DspConnectionPermitted { get; private set; }
		public event Action DspConnectionPermittedChanged;

		private PRIRORA.NetworkTypes.LicenceManagerArgs.LicensedFeaturesValueEventArgs licenceArguments;

		/// <summary>
		/// Rebuilds the licensed list from the stored licence data and moves to the highest usable
		/// pack, clearing the showfile by default if the pack changes.
		/// </summary>
		public void ApplyPackLicences(bool clearShowfileIfPackChanges = true) {
			processingPacksAllowed.Clear();

			PRIRORA.NetworkTypes.LicenceManagerArgs.LicensedFeaturesValueEventArgs licensedFeatures = licenceArguments;

			// With no licence data, and for non-broadcast families, the list ends up holding only
			// None, which may drop a DSP-connected system to None.
			if (licensedFeatures == null) {
				Log.TraceEvent(TraceEventType.Error, "Failed to apply processing pack licences - no licence info available");
			} else if (Options.Options.IsBroadcastFamily) {
				// The highest licensed pack implies every lower one, e.g. a Pack 3 licence allows
				// Pack3, Pack2 and Pack1; with no pack licence only None remains.
				if (licensedFeatures.IsFeatureLicensed(PRIRORA.NetworkTypes.LicenceManagerArgs.LicenceFeatures.LicensedFeature.TProcessingPack5)) {
					processingPacksAllowed.Add(AudioProcessingPack.Pack5);
					processingPacksAllowed.Add(AudioProcessingPack.Pack4);
					processingPacksAllowed.Add(AudioProcessingPack.Pack3);
					processingPacksAllowed.Add(AudioProcessingPack.Pack2);
					processingPacksAllowed.Add(AudioProcessingPack.Pack1);
				} else if (licensedFeatures.IsFeatureLicensed(PRIRORA.NetworkTypes.LicenceManagerArgs.LicenceFeatures.LicensedFeature.TProcessingPack4)) {
					processingPacksAllowed.Add(AudioProcessingPack.Pack4);
					processingPacksAllowed.Add(AudioProcessingPack.Pack3);
					processingPacksAllowed.Add(AudioProcessingPack.Pack2);
					processingPacksAllowed.Add(AudioProcessingPack.Pack1);
				} else if (licensedFeatures.IsFeatureLicensed(PRIRORA.NetworkTypes.LicenceManagerArgs.LicenceFeatures.LicensedFeature.TProcessingPack3)) {
					processingPacksAllowed.Add(AudioProcessingPack.Pack3);
					processingPacksAllowed.Add(AudioProcessingPack.Pack2);
					processingPacksAllowed.Add(AudioProcessingPack.Pack1);
				} else if (licensedFeatures.IsFeatureLicensed(PRIRORA.NetworkTypes.LicenceManagerArgs.LicenceFeatures.LicensedFeature.TProcessingPack2)) {
					processingPacksAllowed.Add(AudioProcessingPack.Pack2);
					processingPacksAllowed.Add(AudioProcessingPack.Pack1);
				} else if (licensedFeatures.IsFeatureLicensed(PRIRORA.NetworkTypes.LicenceManagerArgs.LicenceFeatures.LicensedFeature.TProcessingPack1)) {
					processingPacksAllowed.Add(AudioProcessingPack.Pack1);
				}
			}
			// None is always appended last, so it stays the fallback when no licensed pack is
			// installed.
			processingPacksAllowed.Add(AudioProcessingPack.None);

			Log.TraceInformation($"{nameof(ApplyPackLicences)} | The following packs are licensed for use: {string.Join(", ", processingPacksAllowed)}");
			ChangePack(HighestAvailablePack(), clearShowfileIfPackChanges);
		}

		/// <summary>
		/// With unlicensed packs allowed, the pack changes only if the new model no longer has it;
		/// otherwise the highest licensed and installed pack is chosen again, which can also move
		/// up. Model-driven changes never clear the showfile.
		/// </summary>
		private void SystemModelOnModelChanged(object sender, EventArgs args) {
			if (AllowUnlicensedPacks) {
				if (!InstalledPacks.Contains(CurrentPack)) {
					Log.TraceInformation($"Model changed, processing pack \"{CurrentPack.ToDescription()}\" is no longer supported.");
					ChangePack(HighestAvailablePack(), false);
				}
			} else {
				Log.TraceInformation("Model changed, refresh current audio processing pack.");
				ChangePack(HighestAvailablePack(), false);
			}
			UpdateValidity();
			UpdateDspConnectionPermitted();
		}

		/// <summary>
		/// Walks the allowed packs in list order and returns the first one the model has installed.
		/// Example: allowed Pack5, Pack4, Pack3, Pack2, Pack1, None and installed Pack3, Pack2,
		/// None gives Pack3; if nothing matches the result is None.
		/// </summary>
		private AudioProcessingPack HighestAvailablePack() {
			IList<AudioProcessingPack> supported = InstalledPacks.ToArray();
			IList<AudioProcessingPack> restricted = SupportedPacks.ToArray();
			AudioProcessingPack supportedMaxPack = AudioProcessingPack.None;
			foreach (AudioProcessingPack audioProcessingPack in restricted) {
				if (supported.Contains(audioProcessingPack)) {
					supportedMaxPack = audioProcessingPack;
					break;
				}
			}
			return supportedMaxPack;
		}

		/// <summary>
		/// Handles a manual selection, which must be both allowed and installed; a null argument is
		/// ignored. A manual change clears the showfile.
		/// </summary>
		public void AttemptToSelectPack(EnumValueEventArgs packArgs) {
			if (packArgs != null) {
				AudioProcessingPack tempPack = packArgs.EnumValue;
				if (SupportedPacks.Contains(tempPack)) {
					if (InstalledPacks.Contains(tempPack)) {
						ChangePack(tempPack, true);
					} else {
						Log.TraceEvent(TraceEventType.Warning, 0, $"Attempt to manually select unsupported audio processing pack \"{tempPack.ToDescription()}\"");
					}
				} else {
					Log.TraceEvent(TraceEventType.Error, 0, $"Attempt to manually select disallowed audio processing pack \"{tempPack.ToDescription()}\"");
				}
			}
		}

		private void ChangePack(AudioProcessingPack newPack, bool clearShowfile) {
			// Selecting the pack already current does nothing, so no events fire and the showfile
			// is kept.
			if (CurrentPack != newPack) {
				AudioProcessingPack oldPack = CurrentPack;
				Log.TraceEvent(TraceEventType.Information, 0, $"Change audio processing pack from \"{oldPack.ToDescription()}\" to \"{newPack.ToDescription()}\"");
				CurrentPack = newPack;

				// Displays and listeners are told before permission is recomputed, and the
				// showfile is cleared last, after the new pack is in place.
				pack.SendEnumValueToDisplays(CurrentPack);
				CurrentPackChanged?.Invoke();
				UpdateDspConnectionPermitted();

				if (clearShowfile) {
					Log.TraceEvent(TraceEventType.Critical, 0, $"Clearing the current showfile following a change of audio processing pack from \"{oldPack.ToDescription()}\" to \"{newPack.ToDescription()}\"");
					Singleton<Project>.Instance.Server.UserClearAll("Local Server Code");
				}
			}
		}

		/// <summary>
		/// Live-family systems and the T80 and T25 models always permit DSP connections; other
		/// systems permit them only when the pack differs from the enum's default value. The event
		/// fires only when the result changes.
		/// </summary>
		private void UpdateDspConnectionPermitted() {
			bool attach = Options.Options.IsLiveFamily || Singleton<SystemModel>.Instance.CurrentModel.TargetsT80() || Singleton<SystemModel>.Instance.CurrentModel.TargetsT25() || CurrentPack != default;
			if ((DspConnectionPermitted != attach)) {
				Log.TraceEvent(TraceEventType.Information, 0, $"Audio processing pack now {(attach ? "permits" : "does NOT permit")} DSP connections");
				DspConnectionPermitted = attach;
				DspConnectionPermittedChanged?.Invoke();
			}
		}

		/// <summary>
		/// Input validity is only granted when unlicensed packs are allowed, and then each switch
		/// is valid only if its pack is installed. Output validity of every switch follows whether
		/// its pack is installed.
		/// </summary>
		private void UpdateValidity() {
			IList<AudioProcessingPack> supported = InstalledPacks.ToArray();
			if (AllowUnlicensedPacks) {
				pack.SetInputValidity(InputValidity.InputValid, true);
				foreach (KeyValuePair<AudioProcessingPack, AssignerFunction> thisSwitch in processingPackSwitches) {
					thisSwitch.Value.SetInputValidity(supported.Contains(thisSwitch.Key) ? InputValidity.InputValid : InputValidity.InputInvalid, true);
				}
			} else {
				pack.SetInputValidity(InputValidity.InputInvalid, true);
			}

			foreach (KeyValuePair<AudioProcessingPack, AssignerFunction> thisSwitch in processingPackSwitches) {
				thisSwitch.Value.SetOutputValidity(supported.Contains(thisSwitch.Key) ? OutputValidity.OutputValid : OutputValidity.OutputInvalid, true);
			}
		}

		/// <summary>
		/// The labels map to different sets: "supported" means installed in the model, "allowed"
		/// means in SupportedPacks and "licensed" means in the licensed list.
		/// </summary>
		private void ShowCmd(UserArgumentValues args) {
			Console.WriteLine($"\nCurrent pack: {CurrentPack.ToDescription()}");
			Console.WriteLine($"Current model: {Singleton<SystemModel>.Instance.CurrentModel.ToDescription()}");

			Console.WriteLine($"Allow unlicensed packs? {(AllowUnlicensedPacks ? "YES" : "NO")}");
			Console.WriteLine($"Permit DSP connections? {(DspConnectionPermitted ? "YES" : "NO")}");

			Console.WriteLine("PACKS:");
			foreach (AudioProcessingPack val in Enum.GetValues(typeof(AudioProcessingPack))) {
				bool supported = InstalledPacks.Contains(val);
				bool allowed = SupportedPacks.Contains(val);
				bool licensed = processingPacksAllowed.Contains(val);
				// Pads the pack name to seven characters so the status columns line up.
				Console.Write($"  {val.ToDescription(),7}");
				Console.Write(supported ? " is supported" : " is NOT supported");
				Console.Write($", {(allowed ? "is allowed" : "is NOT allowed")}");
				Console.Write($", {(licensed ? "is licensed" : "is NOT licensed")}");
				Console.WriteLine();
			}
		}

		/// <summary>
		/// Always lets a pack change clear the showfile, then reports whether the pack changed by
		/// comparing against the pack read before applying.
		/// </summary>
		private void ApplyLicencesCmd(UserArgumentValues args) {
			AudioProcessingPack origPack = CurrentPack;
			Console.WriteLine( "Checking and applying processing pack licences...");
			ApplyPackLicences(true);
			Console.WriteLine(origPack == CurrentPack ? $"No change, the current pack remains \"{CurrentPack.ToDescription()}\"" : $"Current pack changed from \"{origPack.ToDescription()}\" to \"{CurrentPack.ToDescription()}\"");
		}
	}
}
