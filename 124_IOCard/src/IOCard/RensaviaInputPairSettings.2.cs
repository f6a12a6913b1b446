/*
 * Exposes two boolean device parameters of one input pair, a source-enable flag and a lock flag,
 * as a network settings object. CreateAIPairs allocates one memory word per parameter on the
 * driver, registers the words, and builds one instance per DeviceIO, each taking the parameters at
 * its own position in those words. Reading Settings copies both current values, ApplySettings
 * writes only the enable flag, and any parameter update raises SettingChanged with a settings
 * object holding just the field that changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.IOCard;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;
using PRIRORA.IODevice.Parameter;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;

namespace PRIRORA.IOCard
{
	internal class RensaviaInputPairSettings : CardIO<PRIRORA.NetworkTypes.IODevice.RensaviaInputPairSettings>
	{
		private readonly Dictionary<Parameters, DeviceParameter> _parameters;

		private RensaviaInputPairSettings(int index, DeviceIO device, Dictionary<Parameters, DeviceParameter> parameters)
			: base(index, device, parameters.Values.ToArray())
		{
			// Must be assigned before CreateEventHandlers, since the Rqr properties look
			// parameters up in this dictionary.
			_parameters = parameters;
			CreateEventHandlers();
		}

		internal DeviceParameter<bool> RqrSrcEnable				{get {return _parameters[Parameters.enableSRC] as DeviceParameter<bool>;}}
		internal DeviceParameter<bool> RqrSrcFsLock				{get {return _parameters[Parameters.fsLock] as DeviceParameter<bool>;}}

		public override PRIRORA.NetworkTypes.IODevice.RensaviaInputPairSettings Settings
		{
			get
			{
				if (Disposed)
					return null;

				return new PRIRORA.NetworkTypes.IODevice.RensaviaInputPairSettings
				{
					SrcEnabled = RqrSrcEnable.FormattedValue,
					LockStatus = RqrSrcFsLock.FormattedValue
				};
			}
		}

		private void CreateEventHandlers()
		{
			RqrSrcEnable.ValueUpdated += EnableSrcUpdated;
			RqrSrcFsLock.ValueUpdated += FsIsLockedUpdated;
		}

		/// <summary>
		/// Returns false when disposed or given null, and otherwise true even if no field was set;
		/// LockStatus is never written here.
		/// </summary>
		public override bool ApplySettings(PRIRORA.NetworkTypes.IODevice.RensaviaInputPairSettings settings)
		{
			if (Disposed)
				return false;

			if (settings == null)
				return false;

			if (settings.FieldIsSet(PRIRORA.NetworkTypes.IODevice.RensaviaInputPairSettings.Fields.SrcEnabled))
				RqrSrcEnable.RequestSet(settings.SrcEnabled);

			return true;
		}

		private static Dictionary<Parameters, WordInMemory> AllocateParameters(CardDriver driver)
		{
			return new Dictionary<Parameters,WordInMemory>
			{
				{ Parameters.enableSRC, (WordInMemory)driver.CloneWithShort(Parameters.enableSRC.ToString(), DataIndexes._enableSrc, true, false) },
				{ Parameters.fsLock, (WordInMemory)driver.CloneWithShort(Parameters.fsLock.ToString(), DataIndexes._fsIsLocked, false, true) },
			};
		}

		internal static RensaviaInputPairSettings[] CreateAIPairs(CardDriver driver, DeviceIO[] ws_AIPairs)
		{
			Dictionary<Parameters, WordInMemory> aipLocalParameters = AllocateParameters(driver);

			driver.AddToInternalList(aipLocalParameters.Values);

			// The lambda's Index is the DeviceIO's position in ws_AIPairs and becomes both the
			// instance index and the slot read from every shared word, e.g. the third DeviceIO
			// gets DeviceParameters[2].
			return ws_AIPairs.Select((ws, Index) => new RensaviaInputPairSettings(Index, ws, aipLocalParameters.CreateParameterList(Index))).ToArray();
		}

		private void EnableSrcUpdated(object sender, PRIRORA.SolraLor.ParameterValueUpdatedEventArgs<bool> e)
		{
			SettingChanged(new PRIRORA.NetworkTypes.IODevice.RensaviaInputPairSettings	{SrcEnabled = e.Value});
		}

		private void FsIsLockedUpdated(object sender, PRIRORA.SolraLor.ParameterValueUpdatedEventArgs<bool> e)
		{
			SettingChanged(new PRIRORA.NetworkTypes.IODevice.RensaviaInputPairSettings	{LockStatus = e.Value});
		}

		private enum Parameters
		{
			enableSRC = 0,
			fsLock,
		}
	}
}
