/*
 * Performs one-time startup wiring for the server and defines the mapping tables that it and other
 * code draw on. ChangeProcess registers a local host provider and a route name generator,
 * initialises the core components and the global tags registry, then passes factory delegates to
 * two core-component initialisers and registers a builder for Dante expansion MADI resources.
 * AddinAttributeEditorSerializer puts Dante and stagebox devices into one shared grouping. The
 * last two classes each hold a static table from an "active" input-source parameter to its
 * network-IO counterparts, and turn each table entry into one assigner function.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LiveAudioServer.IO;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.Adaptors;
using PRIRORA.AssignerLib.Triggers;
using PRIRORA.AssignerNetworked.Networking.Triggers;
using PRIRORA.AudioEngineLib;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.ConsoleIO;
using PRIRORA.WelveZo.Device;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.GenericControl.IncomingMessageHandlers;
using PRIRORA.SolraLor.GenericControl.OutgoingMessageHandlers;
using PRIRORA.SolraLor.Groups;
using PRIRORA.SolraLor.OutgoingIds;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.SolraLor.Parameters.IncomingMessageHandlers;
using PRIRORA.SolraLor.Tagging;
using PRIRORA.NetworkAdapterSetup;
using PRIRORA.NetworkTypes;
using PRIRORA.RoutingEngine;
using PRIRORA.StatusBarLib;
using PRIRORA.TempestDante;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.NetworkConfig;
using PRIRORA.UtilsLib;

namespace LiveAudioServer
{
    internal static class MenuEventArgsEditorSerializer
    {
        /// <summary>
        /// Runs the registrations in a fixed sequence, and the global tags registry is initialised
        /// only after CoreComponentsImporter.Initialise has run. The factory arguments are lambdas,
        /// so the serializer objects are created only when the initialisers invoke them, not here.
        /// </summary>
        internal static void ChangeProcess()
        {
            LocalHostProviderManager.Instance.RegisterLocalHostProvider(new XmlFileConverterEditorSerializer());
            RouteNameGeneratorProvider.RegisterRouteNameGenerator(new RouteNameGenerator());
            CoreComponentsImporter.Initialise();
            CoreComponentsImporter.GlobalTagsRegistry.Initialise(new GlobalTagUidFactoryGenericFunction());
            var coreComponentsInitialiserFactories = new PRIRORA.TempestDante.Construction.CoreComponentsInitialiserFactories(() =>
                new DirectoryTypeEditorSerializer());
            var devIoCoreComponentsInitialiserFactories = new PRIRORA.TempestDante.IODevice.Construction.CoreComponentsInitialiserFactories(() =>
                new AddinStackEditorSerializer(),
                () => new QueueAttributeEditorSerializer(),
                () => new AddinAttributeEditorSerializer());
            PRIRORA.TempestDante.Construction.CoreComponentsInitialiser.Init(coreComponentsInitialiserFactories);
            PRIRORA.TempestDante.IODevice.Construction.CoreComponentsInitialiser.Init(devIoCoreComponentsInitialiserFactories);
            // The ToArray calls sit inside the lambda, so each invocation of the builder copies
            // the AudioEngine index collections as they are at that moment rather than at
            // registration.
            DanteExpansionMadiResourcesBuilder.RegisterBuilderFunc(() => new MenuItemLoaderEditorSerializer(AudioEngine.DanteMadiConnectorIndices.ToArray(), AudioEngine.DanteLockStatusIndices.ToArray(), AudioEngine.DanteRedundancyStatusIndices.ToArray(), ConsoleSampleRateStatus.Instance, AudioEngine.Instance.DanteBrooklynSrcController, AudioEngine.Instance.DanteSampleRatePushHandler));
            TeltanexConverterEditorSerializer.ReplaceBuilder();
            SymbolDesignerEditorSerializer.UncheckStream();
        }
    }

    /// <summary>
    /// Both Dante and stagebox devices resolve to the same static GroupingID instance, and console
    /// devices resolve to the default grouping.
    /// </summary>
    internal sealed class AddinAttributeEditorSerializer : IProvidesGroupingIds
    {
        private static readonly GroupingID NetworkIo = new GroupingID("Configured Network IO");

        /// <summary>
        /// As an explicit interface implementation, this is reachable only through an
        /// IProvidesGroupingIds reference. Unknown throws NotSupportedException, while a value
        /// outside the listed cases throws ArgumentOutOfRangeException. For example,
        /// DeviceOrigin.Stagebox returns the "Configured Network IO" grouping.
        /// </summary>
        GroupingID IProvidesGroupingIds.GetGroupingId(DeviceOrigin deviceOrigin)
        {
            switch (deviceOrigin)
            {
                case DeviceOrigin.Unknown:
                    throw new NotSupportedException("Unknown device origin is not supported");
                case DeviceOrigin.Dante:
                case DeviceOrigin.Stagebox:
                    return NetworkIo;
                case DeviceOrigin.Console:
                    return DefaultDeviceGroupingIdsProvider.DefaultGroupingId;
                default:
                    throw new ArgumentOutOfRangeException(nameof(deviceOrigin));
            }
        }
    }

    internal sealed class DialogFactoryEditorSerializer
    {
        /// <summary>
        /// Maps each family to an index: Wing maps to 0 and Narrow to 1.
        /// </summary>
        private static readonly Dictionary<Families, int> FamilyToIndexMap = new Dictionary<Families, int>
        {
            {Families.Wing, 0},
            {Families.Narrow, 1}
        };

        /// <summary>
        /// Each group parameter forwards to exactly two targets, each of which is a parameter id
        /// paired with a name prefix. Only the press-hold entry uses a non-empty prefix,
        /// "PressHold.", on its HighSensitivity target.
        /// </summary>
        private static readonly Dictionary<InputSourceControlParameterId, NetworkStreamEditorSerializer[]> GroupParameterIdToNetIoParameterIds =
            new Dictionary<InputSourceControlParameterId, NetworkStreamEditorSerializer[]>
            {
                {
                    InputSourceControlParameterId.ActiveGain, new[]
                    {
                        new NetworkStreamEditorSerializer(InputSourceControlParameterId.Gain),
                        new NetworkStreamEditorSerializer(InputSourceControlParameterId.ActiveNetIoGain),
                    }
                },
                {
                    InputSourceControlParameterId.ActivePad, new[]
                    {
                        new NetworkStreamEditorSerializer(InputSourceControlParameterId.Pad),
                        new NetworkStreamEditorSerializer(InputSourceControlParameterId.NetIoPad),
                    }
                },
                {
                    InputSourceControlParameterId.ActiveHighGainSensitivity, new[]
                    {
                        new NetworkStreamEditorSerializer(InputSourceControlParameterId.HighSensitivity),
                        new NetworkStreamEditorSerializer(InputSourceControlParameterId.NetIoAnalogueMicInputMode),
                    }
                },
                {
                    InputSourceControlParameterId.ActiveHpfLimiterFudgeToGetItWorking, new[]
                    {
                        new NetworkStreamEditorSerializer(InputSourceControlParameterId.HpfIn),
                        new NetworkStreamEditorSerializer(InputSourceControlParameterId.LimiterIn),
                    }
                },
                {
                    InputSourceControlParameterId.ActiveLivePressHoldHighGainSensitivity, new[]
                    {
                        new NetworkStreamEditorSerializer(InputSourceControlParameterId.HighSensitivity, "PressHold."),
                        new NetworkStreamEditorSerializer(InputSourceControlParameterId.NetIoAnalogueMicInputMode),
                    }
                }
            };

        /// <summary>
        /// Passes 0 as the fallback value for a family missing from the map.
        /// </summary>
        private static int PublishSelection(EnumValueEventArgs<Families> enumValue)
        {
            return FamilyToIndexMap.TryGetValueOrDefault(enumValue.EnumValue, 0);
        }

        /// <summary>
        /// Builds one forwarding function per table entry. The key is resolved with an empty
        /// prefix, and each target is resolved with its own prefix. For example,
        /// ActiveHighGainSensitivity yields bitmapOutput(ActiveHighGainSensitivity, "") forwarding
        /// to bitmapOutput(HighSensitivity, "") and bitmapOutput(NetIoAnalogueMicInputMode, "").
        /// The query is deferred, so bitmapOutput runs again on every enumeration of the result.
        /// </summary>
        public static IEnumerable<AssignerFunction> UncheckStream(Func<InputSourceControlParameterId, string, FunctionId> bitmapOutput)
        {
            return from item in GroupParameterIdToNetIoParameterIds
                let functionId = bitmapOutput(item.Key, string.Empty)

                let netIoFunctionIds = item.Value.Select(e => bitmapOutput(e.ParameterId, e.Prefix))

                select
                        new ForwardingWithoutConversionAndFeedbackFilterAssignerFunction(functionId,
                            netIoFunctionIds.ToArray());
        }

        /// <summary>
        /// Pairs a parameter id with the prefix used when resolving its function id; both values
        /// are fixed at construction.
        /// </summary>
        private class NetworkStreamEditorSerializer
        {
            private readonly InputSourceControlParameterId _parameterId;
            private readonly string _prefix;

            /// <summary>
            /// Chains to the two-argument constructor with an empty prefix, which covers every
            /// target except the press-hold one.
            /// </summary>
            internal NetworkStreamEditorSerializer(InputSourceControlParameterId parameterId) : this(parameterId, string.Empty)
            {

            }

            internal NetworkStreamEditorSerializer(InputSourceControlParameterId parameterId, string prefix)
            {
                _parameterId = parameterId;
                _prefix = prefix;
            }

            internal InputSourceControlParameterId ParameterId => _parameterId;

            internal string Prefix => _prefix;
        }
    }


    /// <summary>
    /// Maps each active network-IO gain-related parameter to a pair of concrete parameters, always
    /// in line-then-mic order.
    /// </summary>
    internal sealed class EmulatorProviderEditorSerializer
    {
        private static readonly Dictionary
            <InputSourceControlParameterId, InputSourceControlParameterId[]> GroupParameterIdToNetIoParameterIds =
                new Dictionary<InputSourceControlParameterId, InputSourceControlParameterId[]>
                {
                    {
                        InputSourceControlParameterId.ActiveNetIoGain, new[]
                        {
                            InputSourceControlParameterId.NetIoLineGain, 
                            InputSourceControlParameterId.NetIoMicGain
                        }
                    },
                    {
                        InputSourceControlParameterId.ActiveNetIoGainCompensationPoint, new[]
                        {
                            InputSourceControlParameterId.NetIoLineGainCompensationPoint, 
                            InputSourceControlParameterId.NetIoMicGainCompensationPoint
                        }
                    },
                    {
                        InputSourceControlParameterId.ActiveNetIoGainCompensatingTrim, new[]
                        {
                            InputSourceControlParameterId.NetIoLineGainCompensatingTrim, 
                            InputSourceControlParameterId.NetIoMicGainCompensatingTrim
                        }
                    },
                    {
                        InputSourceControlParameterId.ActiveResetNetIoGainCompensation, new[]
                        {
                            InputSourceControlParameterId.ResetNetIoLineGainCompensation, 
                            InputSourceControlParameterId.ResetNetIoMicGainCompensation
                        }
                    }
                };

        /// <summary>
        /// This is an iterator, so nothing runs, including the first calibratorInstance call, until
        /// enumeration starts. Every entry produces one forwarding function that shares the
        /// analogue mic input mode id and the same index chooser.
        /// </summary>
        public static IEnumerable<AssignerFunction> ReplaceBuilder(
            Func<InputSourceControlParameterId, FunctionId> calibratorInstance)
        {
            var analogMatchId =
                calibratorInstance(InputSourceControlParameterId.NetIoAnalogueMicInputMode);

            // Returns 1 only when the LED status is On; any other status, including an unlit one,
            // returns 0. Given the line-then-mic order of each pair, index 0 corresponds to the
            // line parameter and index 1 to the mic parameter.
            FunctionForwardingAssignerFunction<LedValueEventArgs>.ValueEventArgsToIndex indexChooser =
                (args) => args.LedStatus != LedStatus.On ? 0 : 1;

            foreach (var item in GroupParameterIdToNetIoParameterIds)
            {

                // For example, the ActiveNetIoGain entry gives leftId =
                // calibratorInstance(ActiveNetIoGain) and rightIds =
                // [calibratorInstance(NetIoLineGain), calibratorInstance(NetIoMicGain)].
                var leftId = calibratorInstance(item.Key);
                var rightIds = (item.Value.Select(calibratorInstance)).ToArray();

                // Both the source and target locations are ActiveSource, so the forwarding stays
                // on the active source.
                yield return new FunctionForwardingAssignerFunction<LedValueEventArgs>(leftId, analogMatchId, AssignerFunctionLocation.ActiveSource, indexChooser,
                    AssignerFunctionLocation.ActiveSource, rightIds);
            }
        }
    }
}
