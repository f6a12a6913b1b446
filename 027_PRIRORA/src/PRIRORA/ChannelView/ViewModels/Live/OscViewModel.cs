/*
 * Drives a channel's external OSC control panel by keeping a map from device index to device name
 * and turning the selected and available indices into names for display. Changes arrive through
 * events wired in the constructor: IP settings refill the map, a new list of available indices
 * rebuilds ValidValueNames, and a new selected index re-resolves ValueName. RequestSetValue goes
 * the other way, from a name back to an index. The device type decides which device page LED is
 * switched on, and Load binds every child to assigner controls in one per-console scope.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using PRIRORA.ChannelView.ViewModels.Live.DetailsWindow.ExternalControl;
using PRIRORA.Severity;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.OSC;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UtilsLib;
using PRIRORA.ViewModel;
using PRIRORA.ViewModel.Presets;

namespace PRIRORA.ChannelView.ViewModels.Live
{
	public class OscViewModel : SelectablePanelViewModel, IValueNameDisplayAndSelection
	{
		private static readonly SeverityTraceSource Logger = new SeverityTraceSource("OscViewModel", SourceLevels.Warning);

		private string currentDeviceName;
		private readonly PathPresetsViewModel presets;
		/// <summary>
		/// Shown when the selected index has no known name, and placed first in every non-empty
		/// list of valid names.
		/// </summary>
		private const string noDevice = "None";

		/// <summary>
		/// Filled only from IP settings events; both the name lookups and the reverse lookup in
		/// RequestSetValue read it.
		/// </summary>
		private readonly Dictionary<int, string> deviceNameViewModelByIndex;

		private OscDevicesIpSettingsAssignerControlViewModel oscDevicesIpSettings;
		private readonly RealAsIntAssignerControlViewModel selectedDeviceIndex;
		private readonly IntListViewModel availableDeviceIndices;
		private readonly EnumAssignerControlViewModel<OscDeviceType> oscDeviceType;
		private readonly RealAsIntAssignerControlViewModel channelOffset;
		private readonly LedSwitchAssignerControlViewModel selected;
		private readonly LedSwitchAssignerControlViewModel selectDbSoundscapePage;
		private readonly LedSwitchAssignerControlViewModel selectGenericOscPage;
		private readonly LedSwitchAssignerControlViewModel selectLisaPage;
		private readonly LedSwitchAssignerControlViewModel selectSpacemapPage;
		private readonly DbSoundscapeViewModel dbSoundscape;
		private readonly LisaViewModel lisa;
		private readonly SpacemapViewModel spacemap;
		private readonly GenericOscViewModel genericOsc;

		private ReadOnlyObservableCollection<string> validValueNames;
		/// <summary>
		/// Set to true in the constructor and never changed afterwards.
		/// </summary>
		private readonly bool selectionEnabled;

		public OscViewModel(PathPresetsViewModel presets)
		{
			selectionEnabled = true;
			this.presets = presets;
			deviceNameViewModelByIndex = new Dictionary<int, string>();

			// Children
			AddChildren(
				OscDevicesIpSettings = new OscDevicesIpSettingsAssignerControlViewModel(),
				selectedDeviceIndex = new RealAsIntAssignerControlViewModel(),
				availableDeviceIndices = new IntListViewModel(),
				oscDeviceType = new EnumAssignerControlViewModel<OscDeviceType>(),
				channelOffset = new RealAsIntAssignerControlViewModel(),
				selectDbSoundscapePage = new LedSwitchAssignerControlViewModel(),
				selectGenericOscPage = new LedSwitchAssignerControlViewModel(),
				selectLisaPage = new LedSwitchAssignerControlViewModel(),
				selectSpacemapPage = new LedSwitchAssignerControlViewModel(),
				dbSoundscape = new DbSoundscapeViewModel(),
				lisa = new LisaViewModel(),
				genericOsc = new GenericOscViewModel(),
				spacemap = new SpacemapViewModel()
				);

			// The selection LED goes into SelectableViewControls under ExternalControlSelected
			// instead of the child list. Its field gets its value here, so the Selected
			// subscription below has to follow this statement.
			SelectableViewControls =
				new Dictionary<string, LedSwitchAssignerControlViewModel>
				{
					{"ExternalControlSelected", selected = new LedSwitchAssignerControlViewModel()}
				};

			// React on changes
			OscDevicesIpSettings.DisplayChanged += OnOscDevicesIpSettingsDisplayChanged;
			AvailableDeviceIndices.IntListDisplayListChanged += OnAvailableDeviceIndicesChanged;
			Selected.BoolLedStateChanged += OnSelectedChanged;
			SelectedDeviceIndex.RealAsIntValueChanged += OnSelectedDeviceIndexChanged;
			ChannelOffsetViewModel.RealAsIntValueChanged += OnChannelOffsetChanged;
			OscDeviceType.ValueChanged += OnOscDeviceTypeChanged;
		}

		/// <summary>
		/// Rebuilds the map from scratch on each display change, so devices missing from the new
		/// settings drop out. When two settings share an index, the later one wins because the
		/// indexer overwrites instead of throwing. Displayed names are not recomputed here; they
		/// refresh on the next change of available or selected indices.
		/// </summary>
		private void OnOscDevicesIpSettingsDisplayChanged(object sender, OscDevicesIpSettingsValueEventArgs e)
		{
			DeviceNameViewModelsByDeviceIndex.Clear();
			foreach (OscDeviceIpSettings thisDeviceIpSettings in e.DeviceSettings)
			{
				DeviceNameViewModelsByDeviceIndex[thisDeviceIpSettings.DeviceIndex] = thisDeviceIpSettings.Name;
			}
		}

		/// <summary>
		/// Only switching the LED on updates the presets, offering the Path section with an empty
		/// name.
		/// </summary>
		private void OnSelectedChanged(object sender, EventArgs e)
		{
			if (Selected.BoolLedState)
			{
				presets.SetAvailableSection(PresetUISection.Path, string.Empty);
			}
		}

		/// <summary>
		/// Each known device type sends its own page LED on and sends nothing to the other three;
		/// any other value sends all four off.
		/// </summary>
		private void OnOscDeviceTypeChanged(object sender, EventArgs e)
		{
			switch (OscDeviceType.Value)
			{
				case NetworkTypes.OSC.OscDeviceType.Generic:
					SelectGenericOscPage.SendOn();
					break;
				case NetworkTypes.OSC.OscDeviceType.Lisa:
					SelectLisaPage.SendOn();
					break;
				case NetworkTypes.OSC.OscDeviceType.DbSoundscape:
					SelectDbSoundscapePage.SendOn();
					break;
				case NetworkTypes.OSC.OscDeviceType.Spacemap:
					SelectSpacemapPage.SendOn();
					break;
				default:
					SelectGenericOscPage.SendOff();
					SelectLisaPage.SendOff();
					SelectDbSoundscapePage.SendOff();
					SelectSpacemapPage.SendOff();
					break;
			}
		}

		public Dictionary<int, string> DeviceNameViewModelsByDeviceIndex => deviceNameViewModelByIndex;

		public OscDevicesIpSettingsAssignerControlViewModel OscDevicesIpSettings
		{
			get => oscDevicesIpSettings;
			set => oscDevicesIpSettings = value;
		}

		public RealAsIntAssignerControlViewModel SelectedDeviceIndex => selectedDeviceIndex;
		public IntListViewModel AvailableDeviceIndices => availableDeviceIndices;
		public EnumAssignerControlViewModel<OscDeviceType> OscDeviceType => oscDeviceType;

		public RealAsIntAssignerControlViewModel ChannelOffsetViewModel => channelOffset;

		public LedSwitchAssignerControlViewModel Selected => selected;
		public LedSwitchAssignerControlViewModel SelectDbSoundscapePage => selectDbSoundscapePage;
		public LedSwitchAssignerControlViewModel SelectGenericOscPage => selectGenericOscPage;

		public LedSwitchAssignerControlViewModel SelectLisaPage => selectLisaPage;

		public LedSwitchAssignerControlViewModel SelectSpacemapPage => selectSpacemapPage;

		public DbSoundscapeViewModel DbSoundscape => dbSoundscape;

		public LisaViewModel Lisa => lisa;

		public SpacemapViewModel Spacemap => spacemap;

		public GenericOscViewModel GenericOsc => genericOsc;

		/// <summary>
		/// The setter forwards a request to the control and raises the change at once, while the
		/// getter reads the control's current value. OnChannelOffsetChanged raises the change again
		/// when the control reports it.
		/// </summary>
		public int ChannelOffset
		{
			get => ChannelOffsetViewModel.RealAsIntValue;
			set
			{
				ChannelOffsetViewModel.RequestSetValue(value);
				OnPropertyChanged(nameof(ChannelOffset));
			}
		}

		/// <summary>
		/// Falls back to an empty string before any name is set, so bindings never see null.
		/// </summary>
		public string ValueName => currentDeviceName ?? string.Empty;

		public ReadOnlyObservableCollection<string> ValidValueNames
		{
			get => validValueNames;
			private set => validValueNames = value;
		}

		public bool SelectionEnabled => selectionEnabled;

		private void OnSelectedDeviceIndexChanged(object sender, EventArgs e)
		{
			UpdateCurrentDeviceName();
		}

		/// <summary>
		/// Resolves the selected index through the map. An unknown index, for example 7 when only 1
		/// and 2 are mapped, is logged and shown as None.
		/// </summary>
		private void UpdateCurrentDeviceName()
		{
			int thisIndex = SelectedDeviceIndex.RealAsIntValue;

			if (!DeviceNameViewModelsByDeviceIndex.TryGetValue(thisIndex, out string thisViewModel))
			{
				Logger.TraceEvent(TraceEventType.Information, 0, "Invalid device index: {0}", thisIndex);
				thisViewModel = noDevice;
			}

			currentDeviceName = thisViewModel;
			OnPropertyChanged(nameof(ValueName));
		}

		private void OnAvailableDeviceIndicesChanged(object sender, ValueEventArgs e)
		{
			ReinitializeDisplayedDevices();
		}

		private void OnChannelOffsetChanged(object sender, EventArgs e)
		{
			OnPropertyChanged(nameof(ChannelOffset));
		}

		public void RequestSetValue(string stringValueName)
		{
			// Show the name even though the index may not be valid. In that case, UpdateCurrentDeviceName will replace it afterwards.
			currentDeviceName = stringValueName;
			OnPropertyChanged(nameof(ValueName));

			// Reverse lookup: scans the map for the first entry whose name equals the given
			// string, case-sensitively, and takes its key. With duplicate names, the first entry
			// in the dictionary's enumeration order wins.
			int deviceIndex = DeviceNameViewModelsByDeviceIndex.FirstOrDefault(pair => pair.Value.Equals(stringValueName)).Key;

			// Select device index
			if (deviceIndex != -1)
				SelectedDeviceIndex.RequestSetValue(deviceIndex);
		}

		/// <summary>
		/// Every child is bound in this one per-console scope, so the four device view models and
		/// the controls share one name space. The names passed below are what tell them apart.
		/// </summary>
		public override void Load()
		{
			base.Load();

			// Build Assigner Controls
			AssignerScope scope = new AssignerScope
			{
				Regularity = AssignerRegularity.PerConsole,
				Regular = 1,
				Index = 0
			};

			DbSoundscape.LoadInScope(scope);
			Lisa.LoadInScope(scope);
			Spacemap.LoadInScope(scope);
			GenericOsc.LoadInScope(scope);
			OscDevicesIpSettings.BuildAssignerControl(scope, nameof(OscDevicesIpSettings));
			SelectedDeviceIndex.BuildAssignerControl(scope, "SelectedOscDeviceIndex");
			AvailableDeviceIndices.BuildAssignerControl(scope, "AvailableOscDeviceIndices");
			OscDeviceType.BuildAssignerControl(scope, nameof(OscDeviceType));
			ChannelOffsetViewModel.BuildAssignerControl(scope, "OscChannelOffset");
			SelectGenericOscPage.BuildAssignerControl(scope, nameof(SelectGenericOscPage));
			SelectLisaPage.BuildAssignerControl(scope, nameof(SelectLisaPage));
			SelectSpacemapPage.BuildAssignerControl(scope, nameof(SelectSpacemapPage));
			SelectDbSoundscapePage.BuildAssignerControl(scope, nameof(SelectDbSoundscapePage));
		}

		/// <summary>
		/// Builds a fresh read-only collection instead of editing the old one, then re-resolves
		/// ValueName, since the name map may have changed since the last selection.
		/// </summary>
		private void ReinitializeDisplayedDevices()
		{
			string[] validNameArray = GetValidValueNames();
			ValidValueNames = new ReadOnlyObservableCollection<string>(new ObservableCollection<string>(validNameArray));
			OnPropertyChanged(nameof(ValidValueNames));
			UpdateCurrentDeviceName();
		}

		/// <summary>
		/// With no list yet, the result is empty and does not even contain None. Otherwise None
		/// comes first and indices without a name are skipped: available [2, 5] with only 2 named A
		/// gives [None, A].
		/// </summary>
		private string[] GetValidValueNames()
		{
			if (AvailableDeviceIndices.IntListDisplayList == null)
				return new string[0];

			List<string> validNames = new List<string> { noDevice };

			foreach (int thisIndex in AvailableDeviceIndices.IntListDisplayList)
			{
				if (DeviceNameViewModelsByDeviceIndex.TryGetValue(thisIndex, out string thisViewModel))
					validNames.Add(thisViewModel);
			}

			return validNames.ToArray();
		}
	}
}
