/*
 * Boolean generic function whose every hardware update raises firstTimer for PathLive listeners,
 * and which reports needing a PathLive copy path only when its own value and the settings'
 * ConnectNode flag are both true.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.GenericFunctionLib;
using System;

namespace AudioServer
{
	internal class TextFileAttribute : BoolGenericFunction, DialogSettings
	{
		protected readonly MenuScope namesDisposed;

		public TextFileAttribute(string name, AssignerRegularity regularity, int regular, int functionIndex, string[] labels, BoolValueEventArgs value, MenuScope settings) : base(value, false)
		{
			namesDisposed = settings;

			SetFunctions(new SwitchGenericAssignerFunction(name, regularity, regular, functionIndex, labels, this), new SnapshotStorageGenericStorage(this, settings.AutoSection), new NoGenericGrouping(this));
		}

		#region PathLive support

		public event EventHandler firstTimer;

		private void RaisePathLiveSettingsChanged()
		{
			// The local copy guards against the handler list changing between the null check and
			// the invoke.
			EventHandler onPathLiveSettingsChanged = firstTimer;
			if (onPathLiveSettingsChanged != null)
				onPathLiveSettingsChanged(this, EventArgs.Empty);
		}

		/// <summary>
		/// True when the assigner needs a pathlive copy path.
		/// </summary>
		public virtual bool CopyAction => CurrentBoolValue.BoolValue && namesDisposed.ConnectNode;

		#endregion

		#region DialogSettings implementation

		void DialogSettings.ExitContext() => RefreshHardware();

		#endregion

		protected override void UpdateHardware()
		{
			// Unlike the enum variant, this notification has no settings check, so every hardware
			// update reaches PathLive listeners.
			RaisePathLiveSettingsChanged();
		}

	}
}
