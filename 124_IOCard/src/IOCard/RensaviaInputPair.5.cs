/*
 * Exposes one input pair of the card as two bool device parameters, SrcEnabled and LockStatus, and
 * maps them to and from RensaviaInputPairSettings. Create builds the memory words once through the
 * driver and gives each DeviceIO the parameters at its own index. Values are read through the
 * Settings getter and written through ApplySettings. Every parameter update is reported back
 * through SettingChanged, with a settings object that carries only the value that changed.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;
using PRIRORA.IODevice.Parameter;
using PRIRORA.IOCard;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes.IODevice;

namespace PRIRORA.IOCard
{
	internal class RensaviaInputPair : CardIO<RensaviaInputPairSettings>
	{
		/// <summary>
		/// Keyed by Param. The same values, in dictionary order, are also passed to the base
		/// constructor as the parameter array.
		/// </summary>
		readonly Dictionary<Param, DeviceParameter> parameters;

		private enum Param // Enables device params to be identified by name
		{
			wrapperLength,
			wrapperAvailable,
		}

		private RensaviaInputPair(int index, DeviceIO io, Dictionary<Param, DeviceParameter> parameters)
			: base(index, io, parameters.Values.ToArray())
		{
			this.parameters = parameters;
			SubscribeToParameters();
		}

		/// <summary>
		/// The entry is cast with as, so this yields null if it is not a
		/// DeviceParameter&lt;bool&gt;.
		/// </summary>
		internal DeviceParameter<bool> SrcEnabledParameter { get { return parameters[Param.wrapperLength] as DeviceParameter<bool>; } }

		internal DeviceParameter<bool> LockStatusParameter { get { return parameters[Param.wrapperAvailable] as DeviceParameter<bool>; } }

		public override RensaviaInputPairSettings Settings
		{
			get 
			{
				// After disposal the parameters are not read at all, and the caller gets null.
				if (Disposed) return null;
				return new RensaviaInputPairSettings
				{ 
					SrcEnabled = SrcEnabledParameter.FormattedValue, 
					LockStatus = LockStatusParameter.FormattedValue 
				}; 
			}
		}

		private void SubscribeToParameters()
		{
			SrcEnabledParameter.ValueUpdated += OnSrcEnabledUpdated;
			LockStatusParameter.ValueUpdated += OnLockStatusUpdated;
		}

		/// <summary>
		/// Returns false when disposed or when settings is null. Only SrcEnabled is written, and
		/// only if its field is marked set, so any LockStatus in settings has no effect. A true
		/// result means the request was passed on, not that the value has been applied.
		/// </summary>
		public override bool ApplySettings(RensaviaInputPairSettings settings)
		{
			if (Disposed) return false;
			if (settings == null) return false;

			if (settings.FieldIsSet(RensaviaInputPairSettings.Fields.SrcEnabled))
				SrcEnabledParameter.RequestSet(settings.SrcEnabled);

			return true;
		}

        // Create a dictionary containing the memory words behind the parameters
		private static Dictionary<Param, WordInMemory> CreateWords(CardDriver driver)
		{
			return new Dictionary<Param, WordInMemory>
			{
                // The Wordin memory instances that facilitate the use of the parameters
				{ Param.wrapperLength, driver.ConnectPathAndPublishAssistant(Param.wrapperLength.ToString(), ToolboxContextConditionSet.nameHeader, true, false) },
				{ Param.wrapperAvailable, driver.ConnectPathAndPublishAssistant(Param.wrapperAvailable.ToString(), ToolboxContextConditionSet.parentNode, false, true) },
			};
		}

		internal static RensaviaInputPair[] Create(CardDriver driver, DeviceIO[] ios)
		{
			var words = CreateWords(driver);
			// Called once with all words, before any pair is built.
			driver.DisableSelectionAndPublishAssistant(words.Values);

			// words is shared by every pair. The pair at position i gets DeviceParameters[i] of
			// each word, so each word must hold a parameter for every entry in ios.
			return ios.Select((io, index) => new RensaviaInputPair(index, io, words.ToParameters(index))).ToArray();
		}

		private void OnSrcEnabledUpdated(object sender, ParameterValueUpdatedEventArgs<bool> e)
		{
			SettingChanged(new RensaviaInputPairSettings { SrcEnabled = e.Value });
		}

		private void OnLockStatusUpdated(object sender, ParameterValueUpdatedEventArgs<bool> e)
		{
			SettingChanged(new RensaviaInputPairSettings { LockStatus = e.Value });
		}
	}
}
