using System;
using NetworkTypes = PRIRORA.NetworkTypes;
using UIFramework = PRIRORA.UIFramework;
using UtilsLib = PRIRORA.UtilsLib;

namespace PRIRORA.ViewModel.IO.Device
{
	/// <summary>
	/// Untyped base, so that device elements can subscribe to any IO element whatever its settings
	/// type.
	/// </summary>
	public abstract class DeviceIOViewModel : UIFramework.ServerStateViewModel
	{
		private int index;
        private EventHandler<NetworkTypes.IODevice.DeviceIOSettingsValueEventArgs> settingsChangeRequested;

		/// <summary>
		/// Construct a new instance.
		/// </summary>
		/// <param name="index">IO element index.</param>
		protected DeviceIOViewModel(int index)
		{
			Index = index;
		}

		/// <summary>
		/// The app index of this element.
		/// </summary>
		public int Index
		{
			get => index;
			private set => index = value;
		}

		protected override void Dispose(bool disposing)
		{
			try
			{
				if (disposing)
				{
                    settingsChangeRequested = null;
				}
			}
			finally
			{
				base.Dispose(disposing);
			}
		}

		/// <summary>
		/// Request settings change event.
		/// </summary>
		internal event EventHandler<NetworkTypes.IODevice.DeviceIOSettingsValueEventArgs> SettingsChangeRequested
        {
            // Delegate.Combine and Remove are used explicitly with no locking, so subscribing from
            // several threads at once can lose a handler.
            add => settingsChangeRequested = (EventHandler<NetworkTypes.IODevice.DeviceIOSettingsValueEventArgs>)(Delegate.Combine(settingsChangeRequested, value));
            remove => settingsChangeRequested = (EventHandler<NetworkTypes.IODevice.DeviceIOSettingsValueEventArgs>)(Delegate.Remove(settingsChangeRequested, value));
        }

        /// <summary>
        /// Raises the settings change requested event.
        /// </summary>
        /// <param name="args"></param>
        protected void OnSettingsChangeRequested(NetworkTypes.IODevice.DeviceIOSettingsValueEventArgs args)
		{
            // Does nothing when no handler is attached or after dispose has cleared the handlers,
            // so change requests are dropped silently.
            settingsChangeRequested?.Invoke(this, args);
		}
    }

    /// <summary>
    /// A ViewModel of an IO device.
    /// </summary>
	public abstract class DeviceIOViewModel<TSettings> : DeviceIOViewModel
        where TSettings : class, UtilsLib.IDeepCloneable, new()
	{
        /// <summary>
		/// Construct a new instance.
		/// </summary>
		/// <param name="index">IO element index.</param>
		protected DeviceIOViewModel(int index)
			: base(index)
		{
		}

		/// <summary>
		/// Update the views with the typed IO specificationsettings.
		/// </summary>
		/// <param name="settings">Typed IO specificationsettings.</param>
		internal virtual bool UpdateViews(TSettings settings)
		{
			// The base accepts every update. Overrides must call it and stop when it returns
			// false.
			return true;			
		}

		protected void RequestChangeSettings(TSettings settings)
		{
		    // SettingsIndex is this element's own Index. The device index is added later by the
		    // host element that forwards the event.
		    OnSettingsChangeRequested(new NetworkTypes.IODevice.DeviceIOSettingsValueEventArgs
		    {
                SettingsIndex = Index,
		        Settings      = settings,
			});
		}

		/// <summary>
		/// Base class for DeviceIO  range specifications.
		/// </summary>
		public class RangeSpecification
		{
			/// <summary>
			/// Kept as a lazy sequence and enumerated again each time it is read. It is not copied,
			/// so later changes to the source show through.
			/// </summary>
			readonly System.Collections.Generic.IEnumerable<TSettings> m_InitialSettings;
			UIFramework.Assigner.RouteNamesAssignerControlViewModel[] m_RouteNames;
			int m_StartIndex;

			/// <summary>
			/// Initial port settings range.
			/// </summary>
			internal System.Collections.Generic.IEnumerable<TSettings> InitialSettings => m_InitialSettings;

			/// <summary>
			/// Construct a new instance.
			/// </summary>
			/// <param name="initialSettings">Initial settings.</param>
			public RangeSpecification(System.Collections.Generic.IEnumerable<TSettings> initialSettings)
			{
				m_InitialSettings = initialSettings;
			}

			/// <summary>
			/// Index of the first port group. ZERO based.
			/// </summary>
			public int StartIndex { get => m_StartIndex; set => m_StartIndex = value; }

            internal UIFramework.Assigner.RouteNamesAssignerControlViewModel[] RouteNames { get => m_RouteNames; set => m_RouteNames = value; }
        }
	}

    public static class DeviceIOViewModelExtensions
    {
		/// <summary>
		/// Process settings results.
		/// </summary>
		public static void ProcessSettings<TSettings>(this System.Collections.Generic.IEnumerable<DeviceIOViewModel<TSettings>> ioRange,
			System.Collections.Generic.IEnumerable<TSettings> settings)
			where TSettings : class, PRIRORA.UtilsLib.IDeepCloneable, new()
		{
			foreach (var i in System.Linq.Enumerable.Zip(settings, ioRange, (s, io) => new { s, io }))
			{
				// The boolean result is discarded, so a rejected update is not reported.
				i.io.UpdateViews(i.s);
			}
		}		
    }
}
