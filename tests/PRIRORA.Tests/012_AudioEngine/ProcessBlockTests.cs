using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using PRIRORA.AudioEngineLib;
using PRIRORA.NetworkTypes;
using Xunit;

namespace PRIRORA.Tests.AudioEngine
{
    /// <summary>
    /// The process blocks: the messages a parameter change sends to the DSP connections, and the
    /// store that hands blocks out.
    /// </summary>
    public class ProcessBlockTests
    {
        /// <summary>
        /// Records each message sent as its command number and body.
        /// </summary>
        private sealed class RecordingConnections : ISendsToConnections
        {
            public readonly List<KeyValuePair<int, byte[]>> Sent = new List<KeyValuePair<int, byte[]>>();

            public void SendMessage(TxMessage txMessage, bool overridePublished = false)
            {
                Sent.Add(new KeyValuePair<int, byte[]>(txMessage.CommandNum, txMessage.Buffer.Take(txMessage.Length).ToArray()));
            }
        }

        private static byte[] Body(params object[] values)
        {
            var bytes = new List<byte>();
            foreach (object value in values)
            {
                if (value is int i) bytes.AddRange(BitConverter.GetBytes(i));
                else if (value is uint u) bytes.AddRange(BitConverter.GetBytes(u));
                else if (value is float f) bytes.AddRange(BitConverter.GetBytes(f));
                else if (value is double d) bytes.AddRange(BitConverter.GetBytes(d));
                else if (value is bool b) bytes.Add(b ? (byte)1 : (byte)0);
            }
            return bytes.ToArray();
        }

        private static ProcessStore<T> NewStore<T>(ISendsToConnections connections, int num) where T : ProcessBlock
        {
            return (ProcessStore<T>)Activator.CreateInstance(typeof(ProcessStore<T>),
                BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] { connections, num }, null);
        }

        [Fact]
        public void StoreHandsOutTheLowestFreeBlockResetAndResent()
        {
            var connections = new RecordingConnections();
            ProcessStore<EqProcess> store = NewStore<EqProcess>(connections, 2);

            EqProcess first = store.Allocate();
            first.SetBiquadCoeffs(0, 1, 2, 3, 4, 0);
            EqProcess second = store.Allocate();

            Assert.Equal(new[] { 0, 1 }, new[] { first.Num, second.Num });
            Assert.True(first.Used && second.Used);
            Assert.Null(store.Allocate());
            Assert.Equal(new[] { 600, 600 }, connections.Sent.Select(m => m.Key));

            // A freed block comes back reset: its coefficients are cleared before it is resent.
            connections.Sent.Clear();
            store.Free(first);
            Assert.False(first.Used);
            Assert.Same(first, store.Allocate());
            byte[] resent = connections.Sent.Last().Value;
            Assert.Equal(Body(0, FixedRoutes.SILENCE, false, 0.0), resent.Take(17).ToArray());
        }

        [Fact]
        public void EqCoefficientsGoOutTogetherWhenTheCombinedValueIsSet()
        {
            var connections = new RecordingConnections();
            var eq = new EqProcess(connections, 3);

            eq.SetBiquadCoeffs(1, 0.5, -0.25, 0.125, 2.0, 0);
            Assert.Empty(connections.Sent);
            eq.CombinedCoeffsE = 0.75;

            var expected = new List<object> { 3 };
            for (int i = 0; i < eq.NumBiquads; i++)
            {
                expected.AddRange(i == 1 ? new object[] { 0.5, -0.25, 0.125, 2.0 } : new object[] { 0.0, 0.0, 0.0, 0.0 });
            }
            expected.Add(0.75);
            Assert.Equal(606, connections.Sent.Single().Key);
            Assert.Equal(Body(expected.ToArray()), connections.Sent.Single().Value);
        }

        [Fact]
        public void AFreedCompressorComesBackWithNoHoldTime()
        {
            var connections = new RecordingConnections();
            ProcessStore<CompProcess> store = NewStore<CompProcess>(connections, 1);

            CompProcess comp = store.Allocate();
            comp.HoldSamples = 480;
            store.Free(comp);
            connections.Sent.Clear();
            Assert.Same(comp, store.Allocate());

            // The hold sample count follows the block number, in state, both routes, the two
            // flags, the sample rate and the four times.
            KeyValuePair<int, byte[]> resent = connections.Sent.Last();
            Assert.Equal(700, resent.Key);
            Assert.Equal(0, BitConverter.ToInt32(resent.Value, 39));
        }

        [Fact]
        public void GateResendsItsHoldAsTheSampleCountTheSetterSent()
        {
            var connections = new RecordingConnections();
            var gate = new GateProcess(connections, 2);

            gate.Hold = 480;
            gate.ResendMessages(connections);

            // The hold follows the block number, in state, both routes, peak mode, the sample
            // rate and the slope.
            Assert.Equal(new[] { 812, 800 }, connections.Sent.Select(m => m.Key));
            Assert.Equal(480, BitConverter.ToInt32(connections.Sent[0].Value, 4));
            Assert.Equal(480, BitConverter.ToInt32(connections.Sent[1].Value, 26));
        }

        [Fact]
        public void AFreedBlitzerComesBackWithTheDefaultRatio()
        {
            var connections = new RecordingConnections();
            ProcessStore<BlitzerProcess> store = NewStore<BlitzerProcess>(connections, 1);

            BlitzerProcess blitzer = store.Allocate();
            blitzer.Ratio = BlitzerNominalRatio.Ten;
            store.Free(blitzer);
            connections.Sent.Clear();
            Assert.Same(blitzer, store.Allocate());

            // The ratio follows the block number, used, in state, the route and the two groups.
            KeyValuePair<int, byte[]> resent = connections.Sent.Last();
            Assert.Equal(9900, resent.Key);
            Assert.Equal((uint)BlitzerNominalRatio.One, BitConverter.ToUInt32(resent.Value, 18));
            Assert.Equal(BlitzerNominalRatio.One, blitzer.Ratio);
        }

        [Fact]
        public void CompressorKeyFollowsTheMainInputUntilTheExternalSidechainIsUsed()
        {
            var connections = new RecordingConnections();
            var comp = new CompProcess(connections, 5);

            comp.SetInputRoute(0, 200);
            comp.SetInputRoute(1, 300);
            comp.Threshold = -12.5;
            Assert.Equal(new[] { 704, 706, 712 }, connections.Sent.Select(m => m.Key));
            Assert.Equal(Body(5, 200), connections.Sent[1].Value);
            Assert.Equal(Body(5, -12.5f), connections.Sent[2].Value);

            connections.Sent.Clear();
            comp.UseExternalSidechain(true);
            comp.SetInputRoute(0, 201);
            Assert.Equal(new[] { 706, 704 }, connections.Sent.Select(m => m.Key));
            Assert.Equal(Body(5, 300), connections.Sent[0].Value);
            Assert.Equal(300, comp.GetInputRoute(1));
            Assert.Equal(FixedRoutes.COMP_KEY_START_SLOT + 5, comp.GetOutputSlot(1));
        }

        [Fact]
        public void MonitorSendsEachFoldSettingUnderItsOwnCode()
        {
            var connections = new RecordingConnections();
            var monitor = new StereoMonitoringProcess(connections, 1);

            Assert.Equal((StereoMonitoringLegChoice)2, monitor.MonoFrom);
            monitor.MonoTo = (StereoMonitoringLegChoice)0;
            monitor.LeftRightReverse = true;

            Assert.Equal(new[] { 6714, 6716 }, connections.Sent.Select(m => m.Key));
            Assert.Equal(Body(1, 0u), connections.Sent[0].Value);
            Assert.Equal(Body(1, true), connections.Sent[1].Value);
        }

        [Fact]
        public void MonitorResetTurnsItsInStateOff()
        {
            var connections = new RecordingConnections();
            var monitor = new StereoMonitoringProcess(connections, 1);

            monitor.InState = true;
            monitor.Init();

            Assert.False(monitor.InState);
        }

        [Fact]
        public void DownMixerAndLoudnessMeterUseTheirMessageCodes()
        {
            var connections = new RecordingConnections();
            var dmix = new DownMixerProcess(connections, 2);
            dmix.SetOutputSumGains(1, new[] { 0.5f, 1f });
            var meter = new LoudnessMeterProcess(connections, 0);
            meter.Trigger(LoudnessMeterProcess.DspTrigger.Stop);
            meter.Trigger(LoudnessMeterProcess.DspTrigger.Start);

            Assert.Equal(new[] { 8108, 8413, 8412 }, connections.Sent.Select(m => m.Key));
            Assert.Equal(Body(2, 1, 0.5f, 1f), connections.Sent[0].Value);
        }

        [Fact]
        public void GuitarChorusSendsFiveTapsAndRefusesAnyOtherCount()
        {
            var connections = new RecordingConnections();
            var chorus = new ChorusGuitarProcess(connections, 1);

            chorus.SetTapsLow(new double[] { 1, 2, 3, 4 });
            Assert.Empty(connections.Sent);
            chorus.SetTapsLow(new double[] { 1, 2, 3, 4, 5 });
            chorus.SetInputRoute(1, 77);

            Assert.Equal(new[] { 0x844, 2106 }, connections.Sent.Select(m => m.Key));
            Assert.Equal(Body(1, 1f, 2f, 3f, 4f, 5f), connections.Sent[0].Value);
            Assert.Equal(FixedRoutes.CHORUS_GUITAR_START_SLOT + 3, chorus.GetOutputSlot(1));
        }

        [Fact]
        public void AutoGainAndAmpCabSendTheirControlsUnderTheirCodes()
        {
            var connections = new RecordingConnections();
            var autoGain = new AutoGainProcess(connections, 2);
            autoGain.SetPreGain(15, 0.5f);
            autoGain.SetInputRoute(3, 40);
            var ampCab = new AmpCabProcess(connections, 1);
            ampCab.Drive = 0.25f;

            Assert.Equal(new[] { 4216, 4208, 4916 }, connections.Sent.Select(m => m.Key));
            Assert.Equal(Body(2, 15, 0.5f), connections.Sent[0].Value);
            Assert.Equal(Body(2, 3, 40), connections.Sent[1].Value);
            Assert.Equal(Body(1, 0.25f), connections.Sent[2].Value);
            Assert.Equal(FixedRoutes.AUTO_GAIN_START_SLOT + 16 * 2 + 3, autoGain.GetOutputSlot(3));
        }

        [Fact]
        public void GeneratorEnhancerBassAmpAnalyserAndVocalChorusSendUnderTheirCodes()
        {
            var connections = new RecordingConnections();
            var generator = new FunctionGeneratorProcess(connections, 0);
            generator.FunctionType = GeneratorFunction.GeneratePinkNoise;
            var enhancer = new EnhancerProcess(connections, 1);
            enhancer.HfDrive = 0.5f;
            var bassAmp = new BassAmpProcess(connections, 2);
            bassAmp.Treble = 0.75f;
            var analyser = new FftAnalyserProcess(connections, 3);
            analyser.Speed = 4;
            var vocal = new ChorusVocalProcess(connections, 4);
            vocal.SetVoiceVol(new double[] { 1, 0.5, 0.25, 0 });

            Assert.Equal(new[] { 1108, 3514, 5018, 3710, 2018 }, connections.Sent.Select(m => m.Key));
            Assert.Equal(Body(0, 3u), connections.Sent[0].Value);
            Assert.Equal(Body(1, 0.5f), connections.Sent[1].Value);
            Assert.Equal(Body(2, 0.75f), connections.Sent[2].Value);
            Assert.Equal(Body(3, 4), connections.Sent[3].Value);
            Assert.Equal(Body(4, 1f, 0.5f, 0.25f, 0f), connections.Sent[4].Value);
            Assert.Equal(FixedRoutes.FFT_ANALYSER_START_SLOT + 3, analyser.GetOutputSlot(0));
        }

        [Fact]
        public void FlangersTransientShaperAndDeNoiserSendUnderTheirCodes()
        {
            var connections = new RecordingConnections();
            var panning = new FlangerPanningProcess(connections, 0);
            panning.LfoDepthPanning = 0.5;
            var bandsplit = new FlangerBandsplitProcess(connections, 1);
            bandsplit.SetCrossoverCoeff(new double[] { 1, 2 });
            bandsplit.SetCrossoverCoeff(new double[] { 1, 2, 3, 4, 5, 6, 7 });
            var shaper = new TransientShaperProcess(connections, 2);
            shaper.Invert = true;
            var deNoiser = new DeNoiserProcess(connections, 3);
            deNoiser.SetGain(5, 0.5);

            Assert.Equal(new[] { 2918, 2816, 3414, 2414 }, connections.Sent.Select(m => m.Key));
            Assert.Equal(Body(3, 5, 0.5), connections.Sent[3].Value);
            Assert.Equal(Body(0, 0.5), connections.Sent[0].Value);
            Assert.Equal(Body(1, 1.0, 2.0, 3.0, 4.0, 5.0, 6.0, 7.0), connections.Sent[1].Value);
            Assert.Equal(Body(2, true), connections.Sent[2].Value);
            Assert.Equal(FixedRoutes.TRANSIENT_SHAPER_SOLO_START_SLOT + 2, shaper.GetOutputSlot(1));
        }

        [Fact]
        public void BusCompressorSideChainFollowsTheMainInputUntilTheExternalKeyIsUsed()
        {
            var connections = new RecordingConnections();
            var busComp = new BusCompProcess(connections, 1);

            busComp.SetInputRoute(0, 50);
            busComp.SetInputRoute(1, 60);
            busComp.UseExternalKey = true;

            Assert.Equal(new[] { 1706, 1706, 1706 }, connections.Sent.Select(m => m.Key));
            Assert.Equal(Body(1, 0, 50), connections.Sent[0].Value);
            Assert.Equal(Body(1, 1, 50), connections.Sent[1].Value);
            Assert.Equal(Body(1, 1, 60), connections.Sent[2].Value);
            Assert.Equal(FixedRoutes.BUS_COMP_SC_START_SLOT + 1, busComp.GetOutputSlot(1));
        }

        [Fact]
        public void GeneratorPlusSendsTheToneFrequencyOnlyForTheTones()
        {
            var connections = new RecordingConnections();
            var generator = new FunctionGeneratorPlusProcess(connections, 2);

            // The 1 kHz tone always sends 1000, whatever the variable tone frequency.
            generator.VariableToneFreqHz = 440;
            generator.FunctionType = GeneratorFunction.GenerateWhiteNoise;
            generator.VariableToneFreqHz = 500;
            generator.FunctionType = GeneratorFunction.GenerateVariableTone;

            Assert.Equal(new[] { 7712, 7710, 7712, 7710 }, connections.Sent.Select(m => m.Key));
            Assert.Equal(Body(2, 1000u), connections.Sent[0].Value);
            Assert.Equal(Body(2, 0u), connections.Sent[1].Value);
            Assert.Equal(Body(2, 500u), connections.Sent[2].Value);
            Assert.Equal(Body(2, 2u), connections.Sent[3].Value);
        }

        [Fact]
        public void GraphicEqEnvelopeFlangerAndBbcPpmSendUnderTheirCodes()
        {
            var connections = new RecordingConnections();
            var graphic = new GraphicProcess(connections, 1);
            graphic.ResendMessages(connections);
            var flanger = new FlangerEnvelopeProcess(connections, 3);
            flanger.Threshold = -20.0;
            flanger.VolDetectCoeff = 0.25f;
            var ppm = new BbcPpmProcess(connections, 4);
            ppm.SetInputRoute(1, 77);

            Assert.Equal(new[] { 1300, 2714, 2716, 9402 }, connections.Sent.Select(m => m.Key));
            Assert.Equal(Body(1), connections.Sent[0].Value.Take(4).ToArray());
            Assert.Equal(Body(3, -20.0), connections.Sent[1].Value);
            Assert.Equal(Body(3, 0.25f), connections.Sent[2].Value);
            Assert.Equal(Body(4, 1, 77), connections.Sent[3].Value);
            Assert.Equal(FixedRoutes.BBC_PPM_START_SLOT + 9, ppm.GetOutputSlot(1));
        }

        [Fact]
        public void SummerFromItsStoreKeepsItsRoutesAndTakesItsSoloSlotFromItsOwnRange()
        {
            var connections = new RecordingConnections();
            ProcessStore<SummerProcess> store = NewStore<SummerProcess>(connections, 2);

            store.Allocate();
            SummerProcess summer = store.Allocate();
            summer.SetInputRoute(1, 42);

            Assert.Equal(1, summer.Num);
            Assert.Equal(new[] { FixedRoutes.SILENCE, 42 }, new[] { summer.GetInputRoute(0), summer.GetInputRoute(1) });
            Assert.Equal(FixedRoutes.SUMMER_START_SLOT + 1, summer.GetOutputSlot(0));
            Assert.Equal(FixedRoutes.SUMMER_SOLO_START_SLOT + 1, summer.GetOutputSlot(1));
            Assert.Empty(connections.Sent);
        }
    }
}
