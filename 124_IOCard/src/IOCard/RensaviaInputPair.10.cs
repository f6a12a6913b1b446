/*
 * Models one input pair of a card as two boolean device parameters, SRC enabled and lock status,
 * which are read into a settings snapshot and reported through SettingChanged when either updates.
 * Only SRC enabled can be changed through ApplySettings. CreateAll creates the shared memory words
 * once, rebuilds the driver's XML file from them, and hands each device the parameters at its own
 * index.
 */
using System.Linq;

using PRIRORA.IODevice;
using PRIRORA.IODevice.Parameter;
using PRIRORA.IODevice.Memory;
using PRIRORA.IOCard;

using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;

namespace PRIRORA.IOCard
{
	internal class RensaviaInputPair : CardIO<RensaviaInputPairSettings>
	{
		private readonly System.Collections.Generic.Dictionary<ParameterId, DeviceParameter> parameters;

		private RensaviaInputPair(int indexOnCard, DeviceIO device, System.Collections.Generic.Dictionary<ParameterId, DeviceParameter> parameters)
			: base(indexOnCard, device, parameters.Values.ToArray())
		{
			this.parameters = parameters;
			this.SubscribeToParameters();
		}

		internal DeviceParameter<bool> SrcEnabledParameter
		{
			get{
				return this.parameters[ParameterId.activeManager] as DeviceParameter<bool>;
			}
		}

		internal DeviceParameter<bool> LockStatusParameter
		{
			get{
				return this.parameters[ParameterId.wrapperSet] as DeviceParameter<bool>;
			}
		}

		/// <summary>
		/// Returns null once disposed; otherwise reads both current formatted values into a new
		/// snapshot.
		/// </summary>
		public override RensaviaInputPairSettings Settings
		{
			get{
				if(this.Disposed){
					return null;
				}
				return new RensaviaInputPairSettings{SrcEnabled = this.SrcEnabledParameter.FormattedValue, 
					LockStatus = this.LockStatusParameter.FormattedValue};
			}
		}

		private void SubscribeToParameters()
		{
			this.SrcEnabledParameter.ValueUpdated += this.OnSrcEnabledUpdated;
			this.LockStatusParameter.ValueUpdated += this.OnLockStatusUpdated;
		}

		/// <summary>
		/// Only the SrcEnabled field is acted on; a LockStatus value is never requested, yet the
		/// call still returns true. Disposed state or null settings return false.
		/// </summary>
		public override bool ApplySettings(RensaviaInputPairSettings settings)
		{
			if(this.Disposed){
				return false;
			}
			if(settings == null){
				return false;
			}

			if(settings.FieldIsSet(RensaviaInputPairSettings.Fields.SrcEnabled)){
				this.SrcEnabledParameter.RequestSet(settings.SrcEnabled);
			}

			return true;
		}

		/// <summary>
		/// The two groups differ in their flag arguments: SRC enabled passes true, false and lock
		/// status passes false, true.
		/// </summary>
		private static System.Collections.Generic.Dictionary<ParameterId, WordInMemory> CreateMemoryWords(CardDriver driver)
		{
			return new System.Collections.Generic.Dictionary<ParameterId, WordInMemory>{{ParameterId.activeManager, driver.OpenGroupAndDisconnectNetwork(ParameterId.activeManager.ToString(), 
				FunctionTokenConditionInfo.reasonSet, true, false)}, {ParameterId.wrapperSet, driver.OpenGroupAndDisconnectNetwork(ParameterId.wrapperSet.ToString(), FunctionTokenConditionInfo.filterSet, false, true)}
			,};
		}

		internal static RensaviaInputPair[] CreateAll(CardDriver driver, DeviceIO[] devices)
		{
			var memoryWords = RensaviaInputPair.CreateMemoryWords(driver);
			driver.RebuildXmlFileAndDisconnectNetwork(memoryWords.Values);
			return devices.Select((device, index) => new RensaviaInputPair(index, device, memoryWords.ToParameterDictionary(index))).ToArray();
		}

		/// <summary>
		/// Each handler reports a settings object with only the changed field assigned.
		/// </summary>
		private void OnSrcEnabledUpdated(object sender, PRIRORA.SolraLor.ParameterValueEventArgs<bool> e)
		{
			this.SettingChanged(new RensaviaInputPairSettings{SrcEnabled = e.Value});
		}

		private void OnLockStatusUpdated(object sender, PRIRORA.SolraLor.ParameterValueEventArgs<bool> e)
		{
			this.SettingChanged(new RensaviaInputPairSettings{LockStatus = e.Value});
		}

		private enum ParameterId
		{
			activeManager,
			wrapperSet
		}
	}
}
