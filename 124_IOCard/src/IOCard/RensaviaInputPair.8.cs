/*
 * Presents each input pair of a card as two device parameters, a SrcEnabled flag and a lock
 * status, and converts them to and from RensaviaInputPairSettings. Create builds one memory layout
 * shared by all pairs and gives each DeviceIO the parameters at its index. Settings reads current
 * values, ApplySettings writes only SrcEnabled, and updates to either parameter are reported
 * through SettingChanged.
 */
using System.Linq;
using System.Collections.Generic;

using PRIRORA.IOCard;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;
using PRIRORA.IODevice.Parameter;
using PRIRORA.NetworkTypes.IODevice;
using Pair = PRIRORA.NetworkTypes.IODevice.RensaviaInputPairSettings;

namespace PRIRORA.IOCard
{
	/// <summary>
	/// The input half of an RENSAVIA pair.
	/// </summary>
	internal class RensaviaInputPair : CardIO<RensaviaInputPairSettings>
	{
        /// <summary>
        /// Keys for the parameter dictionary and the word names passed to the driver:
        /// categoryHeader holds SrcEnabled, containerInstance the lock status.
        /// </summary>
        private enum ParameterName
        {
            categoryHeader,
            containerInstance
        }

        /// <summary>
        /// The dictionary is assigned before subscribing because the properties read it.
        /// </summary>
        private RensaviaInputPair(int index, DeviceIO io, Dictionary<ParameterName, DeviceParameter> parameters)
		: base(index, io, parameters.Values.ToArray())
		{
			this.parameters = parameters;
			SubscribeToParameters();
		}

		readonly Dictionary<ParameterName, DeviceParameter> parameters;

		internal DeviceParameter<bool> SrcEnabledParameter
		{
			get { return parameters[ParameterName.categoryHeader] as DeviceParameter<bool>; }
		}

		internal DeviceParameter<bool> LockStatusParameter
		{
			get { return parameters[ParameterName.containerInstance] as DeviceParameter<bool>; }
		}

		/// <summary>
		/// Returns null once disposed; otherwise a fresh snapshot of both values.
		/// </summary>
		public override RensaviaInputPairSettings Settings
		{
			get
			{
				if(Disposed)
					return null;

				return new Pair
				{
					SrcEnabled = SrcEnabledParameter.FormattedValue,
                    LockStatus = LockStatusParameter.FormattedValue
				};
			}
		}

		void SubscribeToParameters()
		{
			SrcEnabledParameter.ValueUpdated += OnSrcEnabledUpdated;
			LockStatusParameter.ValueUpdated += OnLockStatusUpdated;
		}

		/// <summary>
		/// Only SrcEnabled is requested; a LockStatus in the settings is ignored.
		/// </summary>
		public override bool ApplySettings(RensaviaInputPairSettings settings)
		{
			if(Disposed)
				return false;
			
			if(settings == null)
				return false;

			if(settings.FieldIsSet(Pair.Fields.Source))
				SrcEnabledParameter.RequestSet(settings.SrcEnabled);

			return true;
		}

		/// <summary>
		/// Builds the two words shared by all pairs, with different flag arguments for the
		/// lock-status word.
		/// </summary>
		static Dictionary<ParameterName, WordInMemory> CreateMemory(CardDriver driver)
		{
			return new Dictionary<ParameterName, WordInMemory>
			{
				{ ParameterName.categoryHeader, (WordInMemory)driver.OpenDirectoryAndClonePane(ParameterName.categoryHeader.ToString(), MenuItemStackActivityService.rootWindow, true, false) },
				{ ParameterName.containerInstance, (WordInMemory)driver.OpenDirectoryAndClonePane(ParameterName.containerInstance.ToString(), MenuItemStackActivityService.generatorHandle, false, true) }
			};
		}

		/// <summary>
		/// Pair i receives element i of each word's DeviceParameters, so every word must hold an
		/// entry for each io.
		/// </summary>
		internal static RensaviaInputPair[] Create(CardDriver driver, DeviceIO[] ios)
		{
            var memory = CreateMemory(driver);
            driver.BuildServerAndClonePane(memory.Values);

            return ios.Select((io, index) => new RensaviaInputPair(index, io, memory.BuildMemory(index))).ToArray();
        }

		/// <summary>
		/// Each handler reports a settings object holding only the changed field.
		/// </summary>
		void OnSrcEnabledUpdated(object sender, PRIRORA.SolraLor.ParameterValueUpdatedEventArgs<bool> e)
		{
			SettingChanged(new Pair {SrcEnabled = e.Value});
		}

		void OnLockStatusUpdated(object sender, PRIRORA.SolraLor.ParameterValueUpdatedEventArgs<bool> e)
		{
			SettingChanged(new Pair {LockStatus = e.Value});
		}
	}
}
