/*
 * Base view models for modules shown on the event screen. The non-generic class holds a fixed
 * UniqueId and a replaceable EventModuleSettings object, which it keeps registered as a child of
 * the container. The generic class adds a mode of enum type TModuleType with change notification
 * and the list of all its values. It also provides a helper that prefixes trace text with the
 * module's identity for subclass tracing.
 */
using System;
using System.Linq;
using System.Text;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.ViewModel.Events
{
    /// <summary>
    /// Abstract <see cref="ViewModel"/> for any sort of module on the Event screen.
    /// </summary>
    public abstract class EventModule : ContainerViewModel
    {
        private readonly int _uniqueId;
        private EventModuleSettings _settings;

        protected EventModule(int uniqueId)
        {
            _uniqueId = uniqueId;
        }

        /// <summary>
        /// The uniqueId of the actual Module
        /// </summary>
        public int UniqueId
        {
            get { return _uniqueId; }
        }

        /// <summary>
        /// <see cref="EventModuleSettings"/> of the current module.
        /// </summary>
        public EventModuleSettings Settings
        {
            get { return _settings; }
            // The old settings are removed as a child before the new ones are added, so the
            // container never holds both. Setting the same instance again removes and re-adds it.
            // SettingsChanged and then PropertyChanged are raised on every set, null included.
            set
            {
                if (_settings != null)
                {
                    RemoveChild(_settings);
                }

                _settings = value;

                if (_settings != null)
                {
                    AddChildren(_settings);
                }

                OnSettingsChanged();

                OnPropertyChanged(nameof(Settings));
            }
        }

        #region SettingsChanged Event

        public event EventHandler SettingsChanged;

        private void OnSettingsChanged()
        {
            SettingsChanged?.Invoke(this, EventArgs.Empty);
        }

        #endregion
    }

    /// <summary>
    /// Base class for and <see cref="EventModule"/> with a mode, such as input sources and
    /// output destinations.
    /// </summary>
    public abstract class EventModule<TModuleType> : EventModule where TModuleType : struct
    {
        private TModuleType _type;

        protected EventModule(int uniqueId) : base(uniqueId)
        {
        }

        /// <summary>
        /// Built once per closed generic type; Enum.GetValues throws for non-enum types, so
        /// TModuleType must in practice be an enum even though the constraint only requires a
        /// struct.
        /// </summary>
        public static readonly System.Collections.Generic.IEnumerable<TModuleType> TypeValues =
            Enum.GetValues(typeof (TModuleType)).Cast<TModuleType>();
 
        public TModuleType Type
        {
            get { return _type; }
            // Change events fire only when the value really differs. The initial value is
            // default(TModuleType), the enum member numbered zero.
            set
            {
                if (!value.Equals(_type))
                {
                    _type = value;
                    OnTypeChanged();
                    OnPropertyChanged(nameof(Type));
                }
            }
        }

        #region TypeChanged Event

        public event EventHandler TypeChanged;

        private void OnTypeChanged()
        {
            TypeChanged?.Invoke(this, EventArgs.Empty);
        }

        #endregion

        protected abstract void TraceEvent(System.Diagnostics.TraceEventType eventType, int id, string format, params object[] args);

        // Shortcut to build a common debug string.
        protected string BuildTraceString(string format)
        {
            StringBuilder infoString = new StringBuilder();
            infoString.Append(GetType().Name ?? "");
            infoString.Append(" (");
            if (Settings != null)
            {
                infoString.Append($"{Settings.EventRoutingId},{Settings.ModuleRoutingId};");
            }       
            infoString.Append($"{UniqueId}): ");
            infoString.Append(format);
            return infoString.ToString();
        }
    }   // EventModule

}   // namespace PRIRORA.ViewModel.Events
