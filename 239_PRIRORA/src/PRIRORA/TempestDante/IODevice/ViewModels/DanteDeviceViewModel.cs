/*
 * Abstract base view model for one Dante network I/O device. The constructor creates eight child
 * controls and registers them with AddChildren. Load then subscribes to the Name control's
 * InputTextChanged event. Each name edit recomputes IsValid and raises PropertyChanged for the two
 * display-name properties. Dispose undoes that subscription. The Is/Has flags at the end report
 * which capability interfaces the concrete subclass implements.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TempestDante.IODevice.ViewModels.Interfaces.Device;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework.Assigner.Annotations;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante.IODevice.ViewModels
{
    public abstract class DanteDeviceViewModel : ContainerViewModel, IHasIpAddresses
    {
        protected const AssignerRegularity Regularity = AssignerRegularity.PerRemoteIODevice;

        #region Fields

        /// <summary>
        /// Stays false until Load runs UpdateIsValid for the first time.
        /// </summary>
        private bool _isValid;

        private int _index;

        private bool _isMarkedHiddenInMainView;

        private bool _isFilteredOut;

        #endregion

        #region Constructor

        /// <summary>
        /// Initialize a new instance of <see cref="DanteDeviceViewModel"/>.
        /// </summary>
        protected DanteDeviceViewModel()
        {
            // Each property is assigned inside the array that registers it, so the get-only
            // properties and the child list cannot diverge. Load depends on Name already existing
            // here.
            AddChildren(new ViewModel[]
            {
                IsOnline = new LedAssignerControlViewModel()
              , HasBeenBrowsed = new LedAssignerControlViewModel()
              , IpAddresses = new StringListAssignerControlViewModel()
              , Manufacturer = new LabelDisplayViewModel()
              , Model = new LabelDisplayViewModel()
              , SampleRate = new SampleRateAssignerControlViewModel()
              , Name = new ValueDisplayStringViewModel()
              , IsPublishingSnmp = new LedSwitchAssignerControlViewModel()
            });
        }

        #endregion

        #region Methods

        /// <summary>
        /// Calls buildOne with the 1-based indices 1..count, so count 3 yields buildOne(1),
        /// buildOne(2), buildOne(3). Count 0 gives an empty collection, and a negative count makes
        /// Enumerable.Range throw ArgumentOutOfRangeException. Callers get the read-only wrapper,
        /// so they see notifications but cannot add or remove items.
        /// </summary>
        protected static ReadOnlyObservableCollection<T> BuildCollection<T>(int count, Func<int, T> buildOne)
        {
            var observableCollection = new ObservableCollection<T>(Enumerable.Range(1, count).Select(buildOne));

            return new ReadOnlyObservableCollection<T>(observableCollection);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Subclasses may override this label. By default it comes from the Classification read off
        /// the class attribute. DeviceType and ShortDisplayName both read through it.
        /// </summary>
        protected virtual string UserFriendlyClassification
        {
            [DebuggerStepThrough]
            get { return Classification.UserFriendlyName; }
        }

        /// <summary>
        /// Gets the display order index of this Device.
        /// </summary>
        public int Index
        {
            // Setting Index raises no PropertyChanged, so a bound view keeps whatever value it
            // read first.
            [DebuggerStepThrough]
            get { return _index; }
            [DebuggerStepThrough]
            internal set { _index = value; }
        }

        /// <summary>
        /// Gets the device type that is displayed in the UI on the left.
        /// </summary>
        public string DeviceType
        {
            [DebuggerStepThrough]
            get { return UserFriendlyClassification; }
        }

        /// <summary>
        /// Gets whether this Model has a valid name and thus is valid or not.
        /// </summary>
        public bool IsValid
        {
            [DebuggerStepThrough]
            get { return _isValid; }
            [DebuggerStepThrough]
            private set
            {
                // UpdateIsValid runs on every name edit, so this guard keeps IsValidChanged and
                // PropertyChanged to real true/false transitions. IsValidChanged is raised before
                // PropertyChanged.
                if (_isValid == value)
                {
                    return;
                }

                _isValid = value;

                OnIsValidChanged();
                OnPropertyChanged(nameof(IsValid));
            }
        }

        /// <summary>
        /// Gets whether this device is manually removed in the user's view.
        /// </summary>
        public bool IsMarkedHiddenInMainView
        {
            get { return _isMarkedHiddenInMainView; }
            set
            {
                if (_isMarkedHiddenInMainView == value)
                {
                    return;
                }

                _isMarkedHiddenInMainView = value;

                OnPropertyChanged(nameof(IsMarkedHiddenInMainView));
                // Raised after PropertyChanged and only when the value actually flips.
                IsMarkedHiddenInMainViewChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Gets or sets whether this model is filtered out.
        /// </summary>
        public bool IsFilteredOut
        {
            get { return _isFilteredOut; }
            set
            {
                if (_isFilteredOut == value)
                {
                    return;
                }

                _isFilteredOut = value;

                OnPropertyChanged(nameof(IsFilteredOut));
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// This event is fired when <see cref="IsMarkedHiddenInMainView"/> changes.
        /// </summary>
        public event EventHandler IsMarkedHiddenInMainViewChanged;

        private void UpdateIsValid()
        {
            // Valid only when the Name control exists and its text is non-null and non-empty. ""
            // gives false, while " " gives true because whitespace counts.
            IsValid = !((Name == null) || string.IsNullOrEmpty(Name.InputText));
        }

        #endregion

        #region Assignable Controls

        public virtual Classification Classification
        {
            get
            {
                // Looks up DeviceClassificationAttribute on this instance and projects its
                // Classification, passing null as the fallback argument.
                return AttributeHelpers.GetValueFromAttribute<DeviceClassificationAttribute, Classification>(this, attribute => attribute.Classification, null);
            }
        }

        [AssignableControl("IsOnlineLed", "DeviceIsOnline")]
        public LedAssignerControlViewModel IsOnline { get; }

        [AssignableControl("HasBeenBrowsed", "DeviceHasBeenBrowsed")]
        public LedAssignerControlViewModel HasBeenBrowsed { get; }

        [AssignableControl("IpAddresses", "DeviceIpAddresses")]
        public StringListAssignerControlViewModel IpAddresses { get; }

        [AssignableControl("Manufacturer", "DeviceManufacturer")]
        public LabelDisplayViewModel Manufacturer { get; }

        [AssignableControl("Model", "DeviceModel")]
        public LabelDisplayViewModel Model { get; }

        [AssignableControl("SampleRate", "DeviceSampleRate")]
        public SampleRateAssignerControlViewModel SampleRate { get; }

        [AssignableControl("Name", "DeviceName")]
        public ValueDisplayStringViewModel Name { get; }

        [AssignableControl("IsPublishingSnmp", "IsDevicePublishingSnmp")]
        public LedSwitchAssignerControlViewModel IsPublishingSnmp { get; }
        /// <summary>
        /// With a classification label "Stagebox" and name "A1", this yields "Stagebox - A1", and
        /// DisplayName yields "Net I/O Stagebox - A1".
        /// </summary>
        public string ShortDisplayName => UserFriendlyClassification + " - " + Name.InputText;
        public string DisplayName => "Net I/O " + ShortDisplayName;

        #endregion

        #region Loading

        /// <exception cref="InvalidOperationException">Internal model consistency error.</exception>
        /// <exception cref="Exception">Failed to build assigner control or other initialization occurred a problem.</exception>
        public override void Load()
        {
            base.Load();

            var name = Name;

            PriroraAssert.Assert(name != null, "name is null.");
            // Subscribing only after base.Load means name edits are tracked from load onward.
            // Dispose removes this handler again.
            name.InputTextChanged += this.OnNameInputTextChanged;
            // No event has fired yet for text already present, so validity is evaluated once here.
            this.UpdateIsValid();
        }

        private void OnNameInputTextChanged(object sender, EventArgs e)
        {
            this.UpdateIsValid();
            // ShortDisplayName and DisplayName depend on Name.InputText, so bindings to them must
            // be told of the change explicitly.
            this.OnPropertyChanged(nameof(this.ShortDisplayName));
            this.OnPropertyChanged(nameof(this.DisplayName));
        }

        #endregion

        #region Events

        /// <summary>
        /// This event is fired when <see cref="IsValid"/> changes.
        /// </summary>
        public event EventHandler IsValidChanged;

        /// <summary>
        /// Triggers the <see cref="IsValidChanged"/> event.
        /// </summary>
        protected virtual void OnIsValidChanged()
        {
            IsValidChanged?.Invoke(this, EventArgs.Empty);
        }

        #endregion

        #region Disposal

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        /// <param name="disposing"><code>true</code> to release both managed and unmanaged resources; <code>false</code> to release only unmanaged resources.</param>
        [DebuggerStepThrough]
        protected override void Dispose(bool disposing)
        {
            try
            {
                // On the finalizer path (disposing false), only base.Dispose runs.
                if (!disposing)
                {
                    return;
                }

                // Clearing the event drops every external IsValidChanged subscriber. Unsubscribing
                // from Name stops that control from holding a reference back to this view model.
                // The finally block still runs base.Dispose if either step throws.
                IsValidChanged = null;
                Name.InputTextChanged -= this.OnNameInputTextChanged;
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        #endregion

        /// <summary>
        /// Each flag is a type test evaluated on every read, so it follows the concrete subclass.
        /// HasSampleRate is constant true because every device gets a SampleRate control in the
        /// constructor.
        /// </summary>
        public bool IsOwnable { get => this is IOwnable; }
        public bool HasChannels { get => this is IHasChannels; }
        public bool HasRensaviaChannels { get => this is IHasRensaviaChannels; }
        public bool HasChannelSwitches { get => this is IHasChannelSwitches; }
        public bool HasGpio { get => this is IHasGpio; }
        public bool HasPsus { get => this is IHasPsus; }
        public bool HasFans { get => this is IHasFans; }
        public bool HasTemperatureSensors { get => this is IHasTemperatureSensors; }
        public bool HasOperatingLevel { get => this is IHasOperatingLevel; }
        public bool HasAutoPad { get => this is IHasAutoPad; }
        public bool HasSampleRate { get => true; }
        public bool HasDanteModules { get => this is IHasDanteModules; }
        public bool HasRecalibrateAll { get => this is IHasRecalibrateAll; }
        public bool HasDeviceProtect { get => this is IHasDeviceProtect; }
        public bool IsResettable { get => this is IResettable; }
    }
}
