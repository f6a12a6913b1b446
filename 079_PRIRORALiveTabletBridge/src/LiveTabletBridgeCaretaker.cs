/*
 * Sets up the live tablet bridge's caretaker: it builds a root view model with a fixed twelve
 * strips and, once the view-model bridge exists, binds many meter and display property paths to
 * update methods on that root's nested view models. CreateBaseRootViewModel must have produced a
 * LiveTabletRootVm before OnViewModelBridgeCreated runs, since registration is skipped otherwise.
 * Each binding pairs a dotted path string with a method group taken from the object reached by
 * walking the same chain of properties on the root.
 */
using System.Windows;
using System.Windows.Threading;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using PRIRORA.ViewModel;
using PRIRORA.ProjectLib;
using PRIRORA.TabletBridge;

namespace PRIRORA.LiveTabletBridge
{
    /// <summary>
    /// Specialises the external-comms caretaker for the tablet bridge by overriding factory and
    /// hook methods; it adds no state beyond the strip count constant and the registrations made on
    /// the inherited m_vmBridge.
    /// </summary>
    class LiveTabletBridgeCaretaker : ExternalCommsCaretaker
    {
        /// <summary>
        /// Fixed strip count handed to LiveTabletRootVm; changing it changes how many strips the
        /// root view model is built with, and nothing here checks it against any other count.
        /// </summary>
        private const int NumberOfStrips = 12;
        /// <summary>
        /// Returns false unconditionally, so this caretaker never asks for a debug window instance.
        /// </summary>
        protected override bool CreateDebugWindowInstance()
        {
            return false;
        }

        /// <summary>
        /// Adds nothing beyond the base clean-up; the update delegates registered in
        /// OnViewModelBridgeCreated are not unregistered here.
        /// </summary>
        public override void CleanUp()
        {
            base.CleanUp();
        }

        /// <summary>
        /// The capabilities argument is ignored: every client gets the same LiveTabletRootVm with
        /// NumberOfStrips strips, whatever it reports.
        /// </summary>
        protected override BaseRootViewModel CreateBaseRootViewModel(ClientCapabilites capabilites)
        {
            return new LiveTabletRootVm(NumberOfStrips);
        }

        protected override void OnViewModelBridgeCreated()
        {
            // The as-cast yields null when RootViewModel is some other type or has not been
            // created, and the early return then leaves the bridge with no update delegates at
            // all.
            var rootVm = RootViewModel as LiveTabletRootVm;

            if (rootVm == null)
                return;

            // Each call pairs a path string with a delegate bound to the object the same property
            // chain reaches right now. The chain is evaluated here, so a null anywhere in it
            // throws at registration and stops every registration after it. Because the target
            // object is captured, replacing that sub view model later would leave the delegate
            // pointing at the old instance. The path is only a string, so a renamed property is
            // not caught by the compiler.
            m_vmBridge.RegisterUpdateDelegateForPropertyPath("StripsVm.MeterData", rootVm.StripsVm.UpdateFaderMeterData);
            m_vmBridge.RegisterUpdateDelegateForPropertyPath("PathProcessingVm.DynamicsViewModel.GateMeterValue", rootVm.PathProcessingVm.DynamicsViewModel.UpdateGateStatus);
            m_vmBridge.RegisterUpdateDelegateForPropertyPath("PathProcessingVm.DynamicsViewModel.CompMeterValue", rootVm.PathProcessingVm.DynamicsViewModel.UpdateCompMeterValue);
            m_vmBridge.RegisterUpdateDelegateForPropertyPath("PathProcessingVm.PathFader.MeterData", rootVm.PathProcessingVm.PathFader.UpdateMeterData);
            m_vmBridge.RegisterUpdateDelegateForPropertyPath("PathProcessingVm.Effects.BusComp.CompMeterValue", rootVm.PathProcessingVm.Effects.BusComp.UpdateCompMeterValue);
            // Only the Low meter path of the multiband compressor is registered, with a method
            // whose name is plural; any other band values are handled only through what that
            // method does.
            m_vmBridge.RegisterUpdateDelegateForPropertyPath("PathProcessingVm.Effects.MultiBandComp.CompMeterValueLow", rootVm.PathProcessingVm.Effects.MultiBandComp.UpdateCompMeterValues);
            m_vmBridge.RegisterUpdateDelegateForPropertyPath("PathProcessingVm.Effects.DeEsser.AttenMeterValue", rootVm.PathProcessingVm.Effects.DeEsser.UpdateAttenuationMeterValue);
            // Three dynamic EQ view models are registered separately, each on its own
            // MeteredLinePoints path, all with the same method name.
            m_vmBridge.RegisterUpdateDelegateForPropertyPath("PathProcessingVm.Effects.DynamicEq.MeteredLinePoints", rootVm.PathProcessingVm.Effects.DynamicEq.UpdateDynamicEQMeterValues);
            m_vmBridge.RegisterUpdateDelegateForPropertyPath("PathProcessingVm.Effects.DynamicEq2.MeteredLinePoints", rootVm.PathProcessingVm.Effects.DynamicEq2.UpdateDynamicEQMeterValues);
            m_vmBridge.RegisterUpdateDelegateForPropertyPath("PathProcessingVm.Effects.DynamicEq1.MeteredLinePoints", rootVm.PathProcessingVm.Effects.DynamicEq1.UpdateDynamicEQMeterValues);
            m_vmBridge.RegisterUpdateDelegateForPropertyPath("PathProcessingVm.Effects.Vhd.VhdMeterValue", rootVm.PathProcessingVm.Effects.Vhd.UpdateMeterValue);
            // The FFT analyser has two bindings: the left plot values and the user time position
            // go to different methods.
            m_vmBridge.RegisterUpdateDelegateForPropertyPath("PathProcessingVm.Effects.FftAnalyser.LeftYValues", rootVm.PathProcessingVm.Effects.FftAnalyser.UpdatePlotValues);
            m_vmBridge.RegisterUpdateDelegateForPropertyPath("PathProcessingVm.Effects.FftAnalyser.UserTimePosition", rootVm.PathProcessingVm.Effects.FftAnalyser.UpdateUserTime);
            m_vmBridge.RegisterUpdateDelegateForPropertyPath("PathProcessingVm.Effects.FenledexMeterVm.FENLEDEXMeterValue", rootVm.PathProcessingVm.Effects.FenledexMeterVm.UpdateFENLEDEXMeterValue);
            // As with the multiband compressor, only the Band1 path is registered.
            m_vmBridge.RegisterUpdateDelegateForPropertyPath("PathProcessingVm.Effects.SubmoniX.Band1MeterValue", rootVm.PathProcessingVm.Effects.SubmoniX.UpdateBandMeterValues);
            m_vmBridge.RegisterUpdateDelegateForPropertyPath("PathProcessingVm.Effects.RackGate.GateMeterValue", rootVm.PathProcessingVm.Effects.RackGate.UpdateGateStatus);
            // The string addresses band index 0 while the delegate is bound to the AutoMix object,
            // not the band, so a single registration per AutoMix size covers whatever
            // UpdateBandMeters does for the whole group.
            m_vmBridge.RegisterUpdateDelegateForPropertyPath("PathProcessingVm.Effects.AutoMix4.Bands[0].BandMeterValue", rootVm.PathProcessingVm.Effects.AutoMix4.UpdateBandMeters);
            m_vmBridge.RegisterUpdateDelegateForPropertyPath("PathProcessingVm.Effects.AutoMix8.Bands[0].BandMeterValue", rootVm.PathProcessingVm.Effects.AutoMix8.UpdateBandMeters);
            m_vmBridge.RegisterUpdateDelegateForPropertyPath("PathProcessingVm.Effects.AutoMix12.Bands[0].BandMeterValue", rootVm.PathProcessingVm.Effects.AutoMix12.UpdateBandMeters);
            m_vmBridge.RegisterUpdateDelegateForPropertyPath("PathProcessingVm.Effects.AutoMix16.Bands[0].BandMeterValue", rootVm.PathProcessingVm.Effects.AutoMix16.UpdateBandMeters);
            m_vmBridge.RegisterUpdateDelegateForPropertyPath("PathProcessingVm.Effects.AutoMix24.Bands[0].BandMeterValue", rootVm.PathProcessingVm.Effects.AutoMix24.UpdateBandMeters);
            m_vmBridge.RegisterUpdateDelegateForPropertyPath("PathProcessingVm.Effects.LissajousGraph.PhaseScopeValues", rootVm.PathProcessingVm.Effects.LissajousGraph.Update);
            m_vmBridge.RegisterUpdateDelegateForPropertyPath("PathProcessingVm.Effects.JellyFishGraph.PhaseScopeValues", rootVm.PathProcessingVm.Effects.JellyFishGraph.Update);
            // This path lives on ScreenQueryPage rather than PathProcessingVm, so the screen query
            // fader gets its own meter binding, separate from the PathProcessingVm path fader
            // registered above.
            m_vmBridge.RegisterUpdateDelegateForPropertyPath("ScreenQueryPage.PathFader.MeterData", rootVm.ScreenQueryPage.PathFader.UpdateMeterData);
            // TfAnalyser has four separate bindings, Mag, Phase, IR and Coherence, each to its own
            // method.
            m_vmBridge.RegisterUpdateDelegateForPropertyPath("PathProcessingVm.Effects.TfAnalyser.MagMeterValues", rootVm.PathProcessingVm.Effects.TfAnalyser.UpdateMag);
            m_vmBridge.RegisterUpdateDelegateForPropertyPath("PathProcessingVm.Effects.TfAnalyser.PhaseMeterValues", rootVm.PathProcessingVm.Effects.TfAnalyser.UpdatePhase);
            m_vmBridge.RegisterUpdateDelegateForPropertyPath("PathProcessingVm.Effects.TfAnalyser.IRMeterValues", rootVm.PathProcessingVm.Effects.TfAnalyser.UpdateIR);
            m_vmBridge.RegisterUpdateDelegateForPropertyPath("PathProcessingVm.Effects.TfAnalyser.CoherenceMeterValues", rootVm.PathProcessingVm.Effects.TfAnalyser.UpdateCoherence);
            // The sidechain level path is routed to a method named UpdateCompMeterValue; the path
            // name and method name differ, so keep both in step when renaming either.
            m_vmBridge.RegisterUpdateDelegateForPropertyPath("PathProcessingVm.Effects.Sourcerer.SidechainLevelMeterValue", rootVm.PathProcessingVm.Effects.Sourcerer.UpdateCompMeterValue);
            // Blitzer has three bindings, for gain reduction, attack modulation and saturation.
            m_vmBridge.RegisterUpdateDelegateForPropertyPath("PathProcessingVm.Effects.Blitzer.GainReductionMeterValue", rootVm.PathProcessingVm.Effects.Blitzer.UpdateGRMeterValues);
            m_vmBridge.RegisterUpdateDelegateForPropertyPath("PathProcessingVm.Effects.Blitzer.AttackModValue", rootVm.PathProcessingVm.Effects.Blitzer.UpdateAttackMeterValues);
            m_vmBridge.RegisterUpdateDelegateForPropertyPath("PathProcessingVm.Effects.Blitzer.SaturationValue", rootVm.PathProcessingVm.Effects.Blitzer.UpdateSaturation);
            // FSN contributes the largest block: the processing order value plus left and right
            // input and output values per stage, with StereoImage also carrying M and S values.
            // Every path names a property on the same FSN object, so adding a stage means adding
            // both the property path and its matching update method.
            m_vmBridge.RegisterUpdateDelegateForPropertyPath("PathProcessingVm.Effects.FSN.EncodedProcessingOrderValue", rootVm.PathProcessingVm.Effects.FSN.UpdateProcessingOrder);
            m_vmBridge.RegisterUpdateDelegateForPropertyPath("PathProcessingVm.Effects.FSN.HpfInputLValue", rootVm.PathProcessingVm.Effects.FSN.UpdateHpfInputLValue);
            m_vmBridge.RegisterUpdateDelegateForPropertyPath("PathProcessingVm.Effects.FSN.HpfInputRValue", rootVm.PathProcessingVm.Effects.FSN.UpdateHpfInputRValue);
            m_vmBridge.RegisterUpdateDelegateForPropertyPath("PathProcessingVm.Effects.FSN.HpfOutputLValue", rootVm.PathProcessingVm.Effects.FSN.UpdateHpfOutputLValue);
            m_vmBridge.RegisterUpdateDelegateForPropertyPath("PathProcessingVm.Effects.FSN.HpfOutputRValue", rootVm.PathProcessingVm.Effects.FSN.UpdateHpfOutputRValue);
            m_vmBridge.RegisterUpdateDelegateForPropertyPath("PathProcessingVm.Effects.FSN.VintageDriveInputLValue", rootVm.PathProcessingVm.Effects.FSN.UpdateVintageDriveInputLValue);
            m_vmBridge.RegisterUpdateDelegateForPropertyPath("PathProcessingVm.Effects.FSN.VintageDriveInputRValue", rootVm.PathProcessingVm.Effects.FSN.UpdateVintageDriveInputRValue);
            m_vmBridge.RegisterUpdateDelegateForPropertyPath("PathProcessingVm.Effects.FSN.VintageDriveOutputLValue", rootVm.PathProcessingVm.Effects.FSN.UpdateVintageDriveOutputLValue);
            m_vmBridge.RegisterUpdateDelegateForPropertyPath("PathProcessingVm.Effects.FSN.VintageDriveOutputRValue", rootVm.PathProcessingVm.Effects.FSN.UpdateVintageDriveOutputRValue);
            // The path uses VioletEq and the method VioletEQ; each keeps its own member's
            // spelling.
            m_vmBridge.RegisterUpdateDelegateForPropertyPath("PathProcessingVm.Effects.FSN.VioletEqInputLValue", rootVm.PathProcessingVm.Effects.FSN.UpdateVioletEQInputLValue);
            m_vmBridge.RegisterUpdateDelegateForPropertyPath("PathProcessingVm.Effects.FSN.VioletEqInputRValue", rootVm.PathProcessingVm.Effects.FSN.UpdateVioletEQInputRValue);
            m_vmBridge.RegisterUpdateDelegateForPropertyPath("PathProcessingVm.Effects.FSN.VioletEqOutputLValue", rootVm.PathProcessingVm.Effects.FSN.UpdateVioletEQOutputLValue);
            m_vmBridge.RegisterUpdateDelegateForPropertyPath("PathProcessingVm.Effects.FSN.VioletEqOutputRValue", rootVm.PathProcessingVm.Effects.FSN.UpdateVioletEQOutputRValue);
            m_vmBridge.RegisterUpdateDelegateForPropertyPath("PathProcessingVm.Effects.FSN.HfCompressorInputLValue", rootVm.PathProcessingVm.Effects.FSN.UpdateHfCompressorInputLValue);
            m_vmBridge.RegisterUpdateDelegateForPropertyPath("PathProcessingVm.Effects.FSN.HfCompressorInputRValue", rootVm.PathProcessingVm.Effects.FSN.UpdateHfCompressorInputRValue);
            m_vmBridge.RegisterUpdateDelegateForPropertyPath("PathProcessingVm.Effects.FSN.HfCompressorOutputLValue", rootVm.PathProcessingVm.Effects.FSN.UpdateHfCompressorOutputLValue);
            m_vmBridge.RegisterUpdateDelegateForPropertyPath("PathProcessingVm.Effects.FSN.HfCompressorOutputRValue", rootVm.PathProcessingVm.Effects.FSN.UpdateHfCompressorOutputRValue);
            m_vmBridge.RegisterUpdateDelegateForPropertyPath("PathProcessingVm.Effects.FSN.StereoImageInputLValue", rootVm.PathProcessingVm.Effects.FSN.UpdateStereoImageInputLValue);
            m_vmBridge.RegisterUpdateDelegateForPropertyPath("PathProcessingVm.Effects.FSN.StereoImageInputRValue", rootVm.PathProcessingVm.Effects.FSN.UpdateStereoImageInputRValue);
            m_vmBridge.RegisterUpdateDelegateForPropertyPath("PathProcessingVm.Effects.FSN.StereoImageInputMValue", rootVm.PathProcessingVm.Effects.FSN.UpdateStereoImageInputMValue);
            m_vmBridge.RegisterUpdateDelegateForPropertyPath("PathProcessingVm.Effects.FSN.StereoImageInputSValue", rootVm.PathProcessingVm.Effects.FSN.UpdateStereoImageInputSValue);
            m_vmBridge.RegisterUpdateDelegateForPropertyPath("PathProcessingVm.Effects.FSN.StereoImageOutputLValue", rootVm.PathProcessingVm.Effects.FSN.UpdateStereoImageOutputLValue);
            m_vmBridge.RegisterUpdateDelegateForPropertyPath("PathProcessingVm.Effects.FSN.StereoImageOutputRValue", rootVm.PathProcessingVm.Effects.FSN.UpdateStereoImageOutputRValue);
            m_vmBridge.RegisterUpdateDelegateForPropertyPath("PathProcessingVm.Effects.FSN.StereoImageOutputMValue", rootVm.PathProcessingVm.Effects.FSN.UpdateStereoImageOutputMValue);
            m_vmBridge.RegisterUpdateDelegateForPropertyPath("PathProcessingVm.Effects.FSN.StereoImageOutputSValue", rootVm.PathProcessingVm.Effects.FSN.UpdateStereoImageOutputSValue);
            m_vmBridge.RegisterUpdateDelegateForPropertyPath("PathProcessingVm.Effects.FSN.TransformerInputLValue", rootVm.PathProcessingVm.Effects.FSN.UpdateTransformerInputLValue);
            m_vmBridge.RegisterUpdateDelegateForPropertyPath("PathProcessingVm.Effects.FSN.TransformerInputRValue", rootVm.PathProcessingVm.Effects.FSN.UpdateTransformerInputRValue);
            m_vmBridge.RegisterUpdateDelegateForPropertyPath("PathProcessingVm.Effects.FSN.TransformerOutputLValue", rootVm.PathProcessingVm.Effects.FSN.UpdateTransformerOutputLValue);
            m_vmBridge.RegisterUpdateDelegateForPropertyPath("PathProcessingVm.Effects.FSN.TransformerOutputRValue", rootVm.PathProcessingVm.Effects.FSN.UpdateTransformerOutputRValue);
        }
    }
}
