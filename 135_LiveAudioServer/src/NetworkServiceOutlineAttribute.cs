/*
 * Maps a device's origin to a grouping id, holds static lookup tables for editor families and for
 * active input-source parameters, and builds forwarding assigner functions for network IO gain.
 * ConfiguredNetworkIoGroupingIdsProvider puts configured-rule and database devices in one shared
 * group and dynamic devices in the default group. ActiveNetIoGainFunctions.Build walks
 * SelectableParameters and, for each active parameter, creates a forwarding function. Each one
 * gets the mic input mode id, an LED-to-index delegate and a line and a mic selector id. The
 * EditorTypeOutlineAttribute tables are filled at type initialisation and are shared by every
 * member of that partial class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LiveAudioServer.IO;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.Adaptors;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.NetworkTypes;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.UtilsLib;

namespace LiveAudioServer
{
	internal sealed class ConfiguredNetworkIoGroupingIdsProvider : IProvidesGroupingIds
	{
		/// <summary>
		/// The single instance returned for every configured-rule and database device.
		/// </summary>
		private static readonly Groups.GroupingID ConfiguredNetworkIoGroupingId = new Groups.GroupingID("Configured Network IO");

		/// <summary>
		/// Explicit interface implementation, so it is only reachable through IProvidesGroupingIds.
		/// Unknown throws NotSupportedException, while a value outside the enum throws
		/// ArgumentOutOfRangeException, so the two failure cases raise different exceptions.
		/// </summary>
		Groups.GroupingID IProvidesGroupingIds.GetGroupingId(DeviceOrigin deviceOrigin)
		{
			switch (deviceOrigin)
			{
				case DeviceOrigin.Unknown:
					throw new NotSupportedException("Unknown device origin is not supported");
				case DeviceOrigin.ConfigRuleUser:
				case DeviceOrigin.Database:
					return ConfiguredNetworkIoGroupingIdsProvider.ConfiguredNetworkIoGroupingId;
				// Devices found dynamically fall back to the default grouping rather than the
				// configured one.
				case DeviceOrigin.Dynamic:
					return DefaultDeviceGroupingIdsProvider.DefaultGroupingId;
				default:
					throw new ArgumentOutOfRangeException("deviceOrigin");
			}
		}
	}

	internal sealed partial class EditorTypeOutlineAttribute
	{
		/// <summary>
		/// Only Padless and Gainless have entries, and GetFamilyIndex maps any other family to 0,
		/// the same index as Padless.
		/// </summary>
		private static readonly Dictionary<Families, int> FamilyIndexes = new Dictionary<Families, int>
		{
			{
				Families.Padless,
				0
			},
			{
				Families.Gainless,
				1
			}
		};

		/// <summary>
		/// Each active parameter is paired with two source parameters in a fixed order; ActivePad,
		/// for example, has Pad first and NetIoPad second. Only the press-hold entry gives its
		/// first source a prefix, "PressHold.", and every other source uses the empty prefix.
		/// </summary>
		private static readonly Dictionary<InputSourceControlParameterId, EditorTypeOutlineAttribute.ParameterSource[]> ActiveParameterSources = new Dictionary<InputSourceControlParameterId, EditorTypeOutlineAttribute.ParameterSource[]>
		{
			{
				InputSourceControlParameterId.ActiveGain,
				new EditorTypeOutlineAttribute.ParameterSource[]
				{
					new EditorTypeOutlineAttribute.ParameterSource(InputSourceControlParameterId.Gain),
					new EditorTypeOutlineAttribute.ParameterSource(InputSourceControlParameterId.ActiveNetIoGain)
				}
			},
			{
				InputSourceControlParameterId.ActivePad,
				new EditorTypeOutlineAttribute.ParameterSource[]
				{
					new EditorTypeOutlineAttribute.ParameterSource(InputSourceControlParameterId.Pad),
					new EditorTypeOutlineAttribute.ParameterSource(InputSourceControlParameterId.NetIoPad)
				}
			},
			{
				InputSourceControlParameterId.ActiveHighGainSensitivity,
				new EditorTypeOutlineAttribute.ParameterSource[]
				{
					new EditorTypeOutlineAttribute.ParameterSource(InputSourceControlParameterId.HighSensitivity),
					new EditorTypeOutlineAttribute.ParameterSource(InputSourceControlParameterId.NetIoAnalogueMicInputMode)
				}
			},
			{
				InputSourceControlParameterId.ActiveHpfLimiterFudgeToGetItWorking,
				new EditorTypeOutlineAttribute.ParameterSource[]
				{
					new EditorTypeOutlineAttribute.ParameterSource(InputSourceControlParameterId.HpfIn),
					new EditorTypeOutlineAttribute.ParameterSource(InputSourceControlParameterId.LimiterIn)
				}
			},
			{
				InputSourceControlParameterId.ActiveLivePressHoldHighGainSensitivity,
				new EditorTypeOutlineAttribute.ParameterSource[]
				{
					new EditorTypeOutlineAttribute.ParameterSource(InputSourceControlParameterId.HighSensitivity, "PressHold."),
					new EditorTypeOutlineAttribute.ParameterSource(InputSourceControlParameterId.NetIoAnalogueMicInputMode)
				}
			}
		};

		/// <summary>
		/// Falls back to 0 when the family has no entry: Gainless yields 1, Padless yields 0, and
		/// any other family also yields 0.
		/// </summary>
		private static int GetFamilyIndex(EnumValueEventArgs<Families> args)
		{
			return DictionaryHelperFunctions.TryGetValueOrDefault<Families, int>(EditorTypeOutlineAttribute.FamilyIndexes, args.EnumValue, 0);
		}

		/// <summary>
		/// Immutable pair of a parameter id and a name prefix, both set only at construction.
		/// </summary>
		private class ParameterSource
		{
			private readonly InputSourceControlParameterId parameterId;

			private readonly string prefix;

			/// <summary>
			/// Chains to the two-argument constructor with an empty prefix, so Prefix is never null
			/// through this path.
			/// </summary>
			internal ParameterSource(InputSourceControlParameterId parameterId) : this(parameterId, string.Empty)
			{
			}

			internal ParameterSource(InputSourceControlParameterId parameterId, string prefix)
			{
				this.parameterId = parameterId;
				this.prefix = prefix;
			}

			internal InputSourceControlParameterId ParameterId
			{
				get
				{
					return this.parameterId;
				}
			}

			internal string Prefix
			{
				get
				{
					return this.prefix;
				}
			}
		}
	}

	internal sealed class ActiveNetIoGainFunctions
	{
		/// <summary>
		/// Iterator method: nothing runs, including the buildId calls, until the result is
		/// enumerated, and each new enumeration calls buildId again. It yields one function per
		/// SelectableParameters entry, four in all.
		/// </summary>
		public static IEnumerable<AssignerFunction> Build(Func<InputSourceControlParameterId, FunctionId> buildId)
		{
			FunctionId micInputModeId = buildId(InputSourceControlParameterId.NetIoAnalogueMicInputMode);
			// Maps the mic input mode LED to an index: On gives 1, and any other status gives 0.
			// Index 0 lines up with the line variant and 1 with the mic variant in each
			// SelectableParameters array.
			FunctionForwardingAssignerFunction<LedValueEventArgs>.ValueEventArgsToIndex micInputModeToIndex = delegate (LedValueEventArgs args)
			{
				if (args.LedStatus != LedStatus.On)
				{
					return 0;
				}
				return 1;
			};
			foreach (KeyValuePair<InputSourceControlParameterId, InputSourceControlParameterId[]> keyValuePair in ActiveNetIoGainFunctions.SelectableParameters)
			{
				FunctionId functionId = buildId(keyValuePair.Key);
				// Select keeps the array order, so selectorFunctions[0] is the line-variant id and
				// selectorFunctions[1] the mic-variant id.
				FunctionId[] selectorFunctions = keyValuePair.Value.Select(buildId).ToArray<FunctionId>();
				// The forwarding function's own id, the mic input mode id and the selector ids all
				// come from the same buildId, so they share one naming scheme.
				yield return new FunctionForwardingAssignerFunction<LedValueEventArgs>(functionId, micInputModeId, AssignerFunctionLocation.DeviceForLockingAndParams, micInputModeToIndex, AssignerFunctionLocation.DeviceForLockingAndParams, selectorFunctions);
			}
		}

		/// <summary>
		/// Every value holds exactly two ids, line first and mic second, matching the 0 and 1 that
		/// micInputModeToIndex can return.
		/// </summary>
		private static readonly Dictionary<InputSourceControlParameterId, InputSourceControlParameterId[]> SelectableParameters = new Dictionary<InputSourceControlParameterId, InputSourceControlParameterId[]>
		{
			{
				InputSourceControlParameterId.ActiveNetIoGain,
				new InputSourceControlParameterId[]
				{
					InputSourceControlParameterId.NetIoLineGain,
					InputSourceControlParameterId.NetIoMicGain
				}
			},
			{
				InputSourceControlParameterId.ActiveNetIoGainCompensationPoint,
				new InputSourceControlParameterId[]
				{
					InputSourceControlParameterId.NetIoLineGainCompensationPoint,
					InputSourceControlParameterId.NetIoMicGainCompensationPoint
				}
			},
			{
				InputSourceControlParameterId.ActiveNetIoGainCompensatingTrim,
				new InputSourceControlParameterId[]
				{
					InputSourceControlParameterId.NetIoLineGainCompensatingTrim,
					InputSourceControlParameterId.NetIoMicGainCompensatingTrim
				}
			},
			{
				InputSourceControlParameterId.ActiveResetNetIoGainCompensation,
				new InputSourceControlParameterId[]
				{
					InputSourceControlParameterId.ResetNetIoLineGainCompensation,
					InputSourceControlParameterId.ResetNetIoMicGainCompensation
				}
			}
		};
	}
}
