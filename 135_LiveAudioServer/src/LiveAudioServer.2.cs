/*
 * Registers the server's providers, factories and builders with the shared libraries at startup,
 * and holds tables that map "active" input-source parameters onto the concrete parameters behind
 * them. AttachComponent makes all of the registrations in one pass and then runs two more setup
 * steps. ConfiguredNetworkIoGroupingIdsProvider is one of the objects produced by the factories
 * handed to the IODevice initialiser. StoreQueueDirectoryManager turns its table into assigner
 * functions that switch between a line target and a mic target according to an LED state.
 * ActivityTokenDirectoryManager keeps its family and parameter-source tables for its private
 * helpers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LiveAudioServer.IO;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.Adaptors;
using PRIRORA.AudioEngineLib;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.ConsoleIO;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Groups;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.NetworkTypes;
using PRIRORA.RoutingEngine;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.UtilsLib;

namespace LiveAudioServer
{
	internal static class DeploymentProviderDirectoryManager
	{
		/// <summary>
		/// The calls run in the order written. The lambdas passed to the initialisers and to the
		/// Dante MADI builder are factories, so the objects they create are built only when the
		/// library invokes them, not during this call.
		/// </summary>
		internal static void AttachComponent()
		{
			Singleton<LocalHostProviderManager>.Instance.RegisterLocalHostProvider(new PageSetDirectoryManager());
			RouteNameGeneratorProvider.RegisterRouteNameGenerator(new RouteNameGenerator());
			CoreComponentsImporter.Initialise();
			CoreComponentsImporter.GlobalTagsRegistry.Initialise(new GlobalTagUidFactoryGenericFunction());
			PRIRORA.TempestDante.Construction.CoreComponentsInitialiser.Init(new PRIRORA.TempestDante.Construction.CoreComponentsInitialiserFactories(() => new BuilderCollectionDirectoryManager()));
			PRIRORA.TempestDante.IODevice.Construction.CoreComponentsInitialiser.Init(new PRIRORA.TempestDante.IODevice.Construction.CoreComponentsInitialiserFactories(() => new ControlSetDirectoryManager(), () => new ToolboxAttributeDirectoryManager(), () => new ConfiguredNetworkIoGroupingIdsProvider()));
			// The ToArray calls sit inside the lambda, so the AudioEngine index collections are
			// copied each time the builder function runs, not once at registration.
			DanteExpansionMadiResourcesBuilder.RegisterBuilderFunc(() => new AssistantSiteDirectoryManager(AudioEngine.DanteMadiConnectorIndices.ToArray(), AudioEngine.DanteLockStatusIndices.ToArray(), AudioEngine.DanteRedundancyStatusIndices.ToArray(), ConsoleSampleRateStatus.Instance, AudioEngine.Instance.DanteBrooklynSrcController, AudioEngine.Instance.DanteSampleRatePushHandler));
			ActivityTableDirectoryManager.ReplaceDomain();
			ActivityEventArgsDirectoryManager.SortStore();
		}

	}

	internal sealed class ConfiguredNetworkIoGroupingIdsProvider : IProvidesGroupingIds
	{
		/// <summary>
		/// This is one static instance, so every configured or discovered device receives the same
		/// GroupingID object.
		/// </summary>
		private static readonly GroupingID ConfiguredNetworkIoGroupingId = new GroupingID("Configured Network IO");

		/// <summary>
		/// Configured and Discovered devices share one grouping, and Reset devices fall back to the
		/// library default. Unknown throws NotSupportedException, and any value outside the enum
		/// throws ArgumentOutOfRangeException.
		/// </summary>
		GroupingID IProvidesGroupingIds.GetGroupingId(DeviceOrigin deviceOrigin)
		{
			switch (deviceOrigin)
			{
				case DeviceOrigin.Unknown:
					throw new NotSupportedException("Unknown device origin is not supported");
				case DeviceOrigin.Configured:
				case DeviceOrigin.Discovered:
					return ConfiguredNetworkIoGroupingId;
				case DeviceOrigin.Reset:
					return DefaultDeviceGroupingIdsProvider.DefaultGroupingId;
				default:
					throw new ArgumentOutOfRangeException("deviceOrigin");
			}
		}

	}

	internal sealed class ActivityTokenDirectoryManager
	{
		/// <summary>
		/// Maps each driver family to a small index: A16_D16Driver is 0 and MadiDriver is 1.
		/// </summary>
		private static readonly Dictionary<Families, int> FamilyIndices = new Dictionary<Families, int>
		{
			{
				Families.A16_D16Driver,
				0
			},
			{
				Families.MadiDriver,
				1
			}
		};

		/// <summary>
		/// Each active parameter lists exactly two sources in a fixed order. Only the
		/// ActiveLivePressHoldHighGainSensitivity entry gives a source a prefix ("PressHold."), and
		/// the other sources use an empty prefix.
		/// </summary>
		private static readonly Dictionary<InputSourceControlParameterId, ParameterSource[]> ActiveParameterSources = new Dictionary<InputSourceControlParameterId, ParameterSource[]>
		{
			{
				InputSourceControlParameterId.ActiveGain,
				new ParameterSource[]
				{
					new ParameterSource(InputSourceControlParameterId.Gain),
					new ParameterSource(InputSourceControlParameterId.ActiveNetIoGain)
				}
			},
			{
				InputSourceControlParameterId.ActivePad,
				new ParameterSource[]
				{
					new ParameterSource(InputSourceControlParameterId.Pad),
					new ParameterSource(InputSourceControlParameterId.NetIoPad)
				}
			},
			{
				InputSourceControlParameterId.ActiveHighGainSensitivity,
				new ParameterSource[]
				{
					new ParameterSource(InputSourceControlParameterId.HighSensitivity),
					new ParameterSource(InputSourceControlParameterId.NetIoAnalogueMicInputMode)
				}
			},
			{
				InputSourceControlParameterId.ActiveHpfLimiterFudgeToGetItWorking,
				new ParameterSource[]
				{
					new ParameterSource(InputSourceControlParameterId.HpfIn),
					new ParameterSource(InputSourceControlParameterId.LimiterIn)
				}
			},
			{
				InputSourceControlParameterId.ActiveLivePressHoldHighGainSensitivity,
				new ParameterSource[]
				{
					new ParameterSource(InputSourceControlParameterId.HighSensitivity, "PressHold."),
					new ParameterSource(InputSourceControlParameterId.NetIoAnalogueMicInputMode)
				}
			}
		};

		/// <summary>
		/// Families not in the table also return 0. For example, MadiDriver gives 1, but any other
		/// family gives the same 0 as A16_D16Driver.
		/// </summary>
		private static int GetFamilyIndex(EnumValueEventArgs<Families> familyArgs)
		{
			return DictionaryHelperFunctions.TryGetValueOrDefault(FamilyIndices, familyArgs.EnumValue, 0);
		}

		/// <summary>
		/// Pairs a parameter id with a name prefix. The one-argument constructor passes
		/// string.Empty, so that source has no prefix.
		/// </summary>
		private class ParameterSource
		{
			private readonly InputSourceControlParameterId parameterId;

			private readonly string prefix;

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
					return parameterId;
				}
			}

			internal string Prefix
			{
				get
				{
					return prefix;
				}
			}
		}
	}

	internal sealed class StoreQueueDirectoryManager
	{
		/// <summary>
		/// In every entry the line variant comes first and the mic variant second. The function
		/// built from each entry depends on this order.
		/// </summary>
		private static readonly Dictionary<InputSourceControlParameterId, InputSourceControlParameterId[]> ActiveNetIoParameters = new Dictionary<InputSourceControlParameterId, InputSourceControlParameterId[]>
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

		/// <summary>
		/// This is an iterator, so nothing runs, not even the first getFunctionId call, until the
		/// result is enumerated. Each new enumeration calls getFunctionId again and builds new
		/// function objects. Each yielded function forwards from the active id, using the mic input
		/// mode function as its selector.
		/// </summary>
		public static IEnumerable<AssignerFunction> ReplaceDomain(Func<InputSourceControlParameterId, FunctionId> getFunctionId)
		{
			FunctionId micInputModeId = getFunctionId(InputSourceControlParameterId.NetIoAnalogueMicInputMode);
			// LED On maps to 1 and every other status maps to 0. With args ordered line then mic,
			// index 1 is the mic id and index 0 is the line id.
			FunctionForwardingAssignerFunction<LedValueEventArgs>.ValueEventArgsToIndex toIndex = ledArgs => ledArgs.LedStatus != LedStatus.On ? 0 : 1;
			foreach (KeyValuePair<InputSourceControlParameterId, InputSourceControlParameterId[]> keyValuePair in ActiveNetIoParameters)
			{
				FunctionId functionId = getFunctionId(keyValuePair.Key);
				// Select keeps the table's order, so args holds the line function id at index 0
				// and the mic function id at index 1.
				FunctionId[] args = keyValuePair.Value.Select(getFunctionId).ToArray();
				yield return new FunctionForwardingAssignerFunction<LedValueEventArgs>(functionId, micInputModeId, AssignerFunctionLocation.Destination, toIndex, AssignerFunctionLocation.Destination, args);
			}
		}
	}

}
