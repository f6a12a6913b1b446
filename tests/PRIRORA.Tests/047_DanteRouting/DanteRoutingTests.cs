using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using PRIRORA.CmdInterp;
using PRIRORA.DanteRouting;
using PRIRORA.Tests.CmdInterp;
using PRIRORA.UtilsLib.Platform.Composition;
using Xunit;
using ICommand = PRIRORA.DanteRouting.Diagnostics.ICommand;

namespace PRIRORA.Tests.DanteRouting
{
    /// <summary>
    /// The part as the program joins it: its bootstrap components composed by MEF from its
    /// assembly, beside a command and an init component that another part exports.
    /// </summary>
    internal static class DanteRoutingBed
    {
        public static readonly List<string> Created = new List<string>();

        private static readonly Lazy<bool> composed = new Lazy<bool>(() =>
        {
            var catalog = new AggregateCatalog(
                new AssemblyCatalog(typeof(IDanteRoutingInitComponent).Assembly),
                new TypeCatalog(typeof(EchoCommand), typeof(RecordingInitComponent)));
            new CompositionContainer(catalog).ComposeParts(new InitComponentImporter<IServerBootstrapComponent>());
            return true;
        });

        public static void Start()
        {
            _ = composed.Value;
        }

        [Export(typeof(ICommand))]
        private sealed class EchoCommand : ICommand
        {
            public CmdBase Cmd { get; } = new Cmd("ECHOdr", "<text> Echoes the text", args =>
            {
                args.GetValueForArgument("text", out string text);
                Console.WriteLine("echo={0}", text);
            }, new MandatoryArgument("text", "what to echo"));
        }

        [Export(typeof(IDanteRoutingInitComponent))]
        private sealed class RecordingInitComponent : IDanteRoutingInitComponent
        {
            public RecordingInitComponent()
            {
                lock (Created)
                    Created.Add(nameof(RecordingInitComponent));
            }
        }
    }

    [Collection("Console")]
    public class DanteRoutingBootstrapTests
    {
        [Fact]
        public void ComposingThePartPutsExportedCommandsUnderTheDanteRoutingLevel()
        {
            DanteRoutingBed.Start();

            var output = InterpTests.RunLines(interp => interp.CmdInterpLoop(), "DanteRouting.ECHOdr hello");

            Assert.Contains("echo=hello", output);
        }

        [Fact]
        public void ComposingThePartCreatesEveryExportedDanteRoutingInitComponent()
        {
            DanteRoutingBed.Start();

            lock (DanteRoutingBed.Created)
                Assert.Equal(new[] { "RecordingInitComponent" }, DanteRoutingBed.Created);
        }
    }

    public class DanteSubscriptionModificationSuppressorTests
    {
        private sealed class Suppressor : ISuppressesDanteSubscriptionModification
        {
            public bool Suppressed;

            public bool IsDanteSubscriptionModificationSuppressed() => Suppressed;
        }

        [Fact]
        public void TheRegisteredSuppressorDecidesAndClearingItLetsModificationsThrough()
        {
            var suppressor = new Suppressor { Suppressed = true };
            try
            {
                DanteSubscriptionModificationSuppressor.RegisterDanteSubscriptionModificationSuppressor(suppressor);
                Assert.True(DanteSubscriptionModificationSuppressor.IsDanteSubscriptionModificationSuppressed());

                suppressor.Suppressed = false;
                Assert.False(DanteSubscriptionModificationSuppressor.IsDanteSubscriptionModificationSuppressed());

                suppressor.Suppressed = true;
                DanteSubscriptionModificationSuppressor.RegisterDanteSubscriptionModificationSuppressor(null);
                Assert.False(DanteSubscriptionModificationSuppressor.IsDanteSubscriptionModificationSuppressed());
            }
            finally
            {
                DanteSubscriptionModificationSuppressor.RegisterDanteSubscriptionModificationSuppressor(null);
            }
        }
    }
}
