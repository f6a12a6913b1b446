using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Threading;
using GraphicsAssigner;
using PRIRORA.AssignerLib;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.GraphicsAssignerLib.Layers;
using PRIRORA.NetworkTypes;
using Xunit;

namespace PRIRORA.Tests.GraphicsAssignerLib
{
    /// <summary>
    /// The layer and bank functions that the layer manager and its layer selection blocks make.
    /// </summary>
    public class LayerFunctionsTests
    {
        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        private static readonly Lazy<Assigner> s_assigner = new Lazy<Assigner>(() => { lock (typeof(Assigner)) return Assigner.TheAssigner ?? new TestAssigner(); });

        /// <summary>Channel views and bays far above the real ones, so each test's functions are its own.</summary>
        private static int s_next = 5000;

        public LayerFunctionsTests()
        {
            Assert.NotNull(s_assigner.Value);
        }

        private static int Next() => Interlocked.Increment(ref s_next);

        private static EventAssignerControl AssignedControl(FunctionId functionId, List<ValueEventArgs> shown = null)
        {
            var control = new EventAssignerControl("LayerFunctionsTests.Control" + Next(), AssignerRegularity.PerConsole, 0, 0);
            if (shown != null)
            {
                control.DisplayChanged += (s, e) => shown.Add(e);
            }
            s_assigner.Value.AssignById(control, functionId);
            return control;
        }

        [Fact]
        public void APressReleaseFunctionRunsItsPressAndReleaseActionsOnly()
        {
            var function = new PressReleaseFunction("LayerFunctionsTests.Swap", AssignerRegularity.PerBay, Next(), 0);
            var runs = new List<string>();
            function.OnPressed = () => runs.Add("pressed");
            function.OnReleased += () => runs.Add("released");
            var control = AssignedControl(function.Id);

            control.Send(new SwitchValueEventArgs(SwitchEventType.Press, 0));
            control.Send(new SwitchValueEventArgs(SwitchEventType.On, 0));
            control.Send(new TextValueEventArgs("not a switch"));
            control.Send(new SwitchValueEventArgs(SwitchEventType.Release, 0));

            Assert.Equal(new[] { "pressed", "released" }, runs.ToArray());
        }

        [Fact]
        public void ABankAssignedToAScreenIsShownOnThatScreen()
        {
            int channelView = Next();
            var screen = new AssignBankToScreenFunction(channelView);
            var shown = new List<ValueEventArgs>();
            AssignedControl(screen.Id, shown);
            var gui = AssignedControl(new FunctionId("AssignBankToScreen", AssignerRegularity.PerConsole, 0, channelView));

            gui.Send(new LayerPositionValueEventArgs("USER 4097 1", 24));

            Assert.Equal(channelView, screen.ChannelViewNumber);
            var position = Assert.IsType<LayerPositionValueEventArgs>(screen.LastDisplayedValue);
            Assert.Equal("USER 4097 1", position.LayerName);
            Assert.Equal(24, position.LayerIndex);
            Assert.Contains(shown, e => e is LayerPositionValueEventArgs p && p.LayerIndex == 24);
        }

        [Fact]
        public void ALayerAndBankSelectedForABayReachesTheBaysOtherControls()
        {
            var selected = new SelectedLayerBankFunction("SelectedLayerBankFunc", AssignerRegularity.PerBay, Next(), 0);
            var layerSelection = new List<ValueEventArgs>();
            AssignedControl(selected.Id, layerSelection);
            var gui = AssignedControl(selected.Id);

            gui.Send(new LayerBankEventArgs("FACT -1 1", 3));
            gui.Send(new TextValueEventArgs("ignored"));

            var layerBank = Assert.IsType<LayerBankEventArgs>(Assert.Single(layerSelection, e => e is LayerBankEventArgs));
            Assert.Equal("FACT -1 1", layerBank.LayerId);
            Assert.Equal(3, layerBank.BankIndex);
        }

        [Fact]
        public void ALayersMementoSavedByTheLayerManagerReadsBackItsLayersAndScreens()
        {
            var memento = new LayersMemento
            {
                Layers = new List<LayerMetadata>
                {
                    new LayerMetadata
                    {
                        TileId = 4097, LayerId = "USER 4097 1", LayerName = "User 1", LayerRegular = 1, LayerType = LayerType.User,
                        Banks = new List<BankMetadata> { new BankMetadata { BankName = "Drums", BankRegular = 1, Regulars = new List<RegularAndRegularity> { new RegularAndRegularity(AssignerRegularity.PerChan, 5) } } }
                    }
                },
                TileIdsCurrentlyOnScreen = new[] { 4098, -1 },
                TileIdToRegular = new Dictionary<int, int> { { 4097, 1 }, { 4098, 2 } },
                SwapMetaDataDictionary = new Dictionary<int, SwapMetaData> { { 4097, new SwapMetaData { SwappedLayerId = "USER 4097 1", SwappedBankRegular = 1 } } }
            };
            // As the project saves it: the memento as a known type, read through the layer manager's resolver.
            var serializer = new DataContractSerializer(typeof(ProjectMemento), new[] { typeof(LayersMemento) }, int.MaxValue, false, false, null, new LayerManagerDataContractResolver());
            var stream = new MemoryStream();
            serializer.WriteObject(stream, memento);
            stream.Position = 0;

            var loaded = Assert.IsType<LayersMemento>(serializer.ReadObject(stream));

            var layer = Assert.Single(loaded.Layers);
            Assert.Equal("USER 4097 1", layer.LayerId);
            Assert.Equal("Drums", Assert.Single(layer.Banks).BankName);
            Assert.Equal(new RegularAndRegularity(AssignerRegularity.PerChan, 5), Assert.Single(layer.Banks[0].Regulars));
            Assert.Equal(4098, loaded.GetTileIdOnFirstScreen());
            Assert.True(loaded.OnScreenIdsContains(4098));
            Assert.False(loaded.OnScreenIdsContains(4097));
            Assert.Equal(2, loaded.TileIdToRegular[4098]);
            Assert.Equal(1, loaded.SwapMetaDataDictionary[4097].SwappedBankRegular);
            Assert.Equal(-1, new LayersMemento().GetTileIdOnFirstScreen());
        }
    }
}
