namespace PRIRORA.NetworkTypes
{
    /// <summary>
    /// Tags Automation sections so they can be suppressed
    /// </summary>
    public enum AutoSection : int
    {
        /// <summary>
        /// NotSet is 0 and is the default of an unset section.
        /// </summary>
        NotSet               = 0,

        /// <summary>
        /// Test is pinned to 1, and every later member counts on from it by position. So Format is
        /// 2, InputRoute 3, EQ 9 and Fader 15.
        /// </summary>
        Test                 = 1,  //  Done    Unit Testing - Not for framework use

        /// <summary>
        /// Inserting a member anywhere above PathLink renumbers every later section. Append new
        /// sections at the end instead.
        /// </summary>
        Format               ,  //  Done    Dsp Full IPC definition

        InputRoute           ,  //  Done    Dsp IOR in Processing Tab ( PP etc )

        Input                ,  //  Done    Rto Underpins Processing Controls

        Labels               ,  //  Done    Dsp Rto Labels previously defined inconsistent ( There was no 'CHANNEL' )

        Delay                ,  //  Done    Dsp

        Filter               ,  //  Done    Dsp

        AllPassFilter        ,  //  Done    Dsp Extended IPC Definition

        EQ                   ,  //  Done    Dsp Main EQ

        Compressor           ,  //  Done    Dsp Main Compressor

        Gate                 ,  //  Done    Dsp Main Gate / Expander

        Inserts              ,  //  Done    Dsp

        /// <summary>
        /// Sends and AuxSends are separate sections with consecutive numbers, 13 and 14.
        /// </summary>
        Sends                ,  //  Done    Dsp
        AuxSends             ,  //  Done    Dsp

        Fader                ,  //  Done    Dsp

        Mute                 ,  //  Done    Dsp

        Panning              ,  //  Done    Dsp

        VcaGrouping          ,  //  Done    Rto Vca Grouping

        BusRouting           ,  //  Done    Rto Mute Group Assignment / Trim / Main Comp Sidechain inpsut

        Output               ,  //  Done    Dsp Rto Output Device Selection / Connection Map / Pad Selection etc

        OutputRouting        ,  //  Done    Rto Input ( or Path? ) Feed Gain matrix into other busses

        Layers               ,  //  Done    Dsp Layers

        FxParams             ,  //  Done    Dsp Plugin parameters

        GpioSettings         ,

        Metering             ,  //  Done    Dsp Metering

        ProcessingOrder      ,  //  Done    Rto Configure processing order, input, insert, sends

        MuteGroup            ,  //  Done    Rto Should be automatable , and now is

        BusSettings          ,  //  Done    Rto

        Solo                 ,  //  Done    Rto Solo

        Matrix               ,  //  Done    Rto Matrix

        FxType               ,  //  Done    Rto Which FX are patched to the Channel ( warning: this will CLOBBER existing FX )

        DisplaySettings      ,  //  Done    Rto Display settings

        DspMasterBusRouting  ,  //  Done    Rto Main Mix -> Main Mix + Dry Main

        DspStemBusRouting    ,  //  Done    Rto Mic -> (Mic, Mic Reverb and Wet)

        DspAuxBusRouting     ,  //  Done    Rto Mic -> (Mic, Mic Reverb and Wet)

        DryMasterBusRouting  ,  //  Done    Rto Main -> Main

        DryStemBusRouting    ,  //  Done    Rto Mic -> (Mic, Mic Reverb)

        DryAuxBusRouting     ,  //  Done    Rto Mic -> (Mic)

        PathMute             ,  //  Done    Rto Unified path mute

        Dynamics1            ,  //  Done    Dsp Dynamics1 (UF1 Case Only)

        Dynamics2            ,  //  Done    Dsp Dynamics2 (UF1 Case Only)

        TrackBusRouting      ,  //  Done    Rto

        MixMinusBusRouting   ,  //  Done    Rto

        AutoMix,  //  Done    Rto

        Afv,  //  Done    Rto

        /// <summary>
        /// Fader2 and FaderRemote are distinct from Fader (15), which has its own number.
        /// </summary>
        Fader2               , // Done Dsp Resource Provider
        FaderRemote, // Dsp custodian is dependency of path activity

        PathLive             ,  //  Done

        /// <summary>
        /// Automates the activity <see cref="T:PRIRORA.NetworkTypes.IDawControl"/> automations
        /// </summary>
        DawControl,  //  Done    Rto

        /// <summary>
        /// Automates the activity state of individual <see cref="IDawControlView"/>s and <see cref="IDawControlMeter"/>s
        /// </summary>
        DynamicAutomation,  //  Done    Rto

        /// <summary>
        /// Holds the links created by an X-Static+ Signal Switcher
        /// </summary>
        SignalSwitcher,

        Talkback,  //  Done

        BackfeedControl, // Unified Backfeed Control

        FftOverlay, // Gate FFT Overlay Enable / Disable / Scale

        Osc, // OSC service

        /// <summary>
        /// Events that are mapped to physical controls, OSC commands, or SoftKeys. Not contained in Path Locks
        /// </summary>
        PathEvents,

        /// <summary>
        /// Only the parts of the plugin that are Showfile and Scene.
        /// All other factory presets are ignored. These are identified by the '#' in the
        /// parameter name (e.g. 'LCS HPF #F1')
        /// </summary>
        FxParamsShowfileSceneOnly,

        /// <summary>
        /// Triggers just the Softkey/User Key Assignment Update
        /// </summary>
        UserKeyAssignments,
        Monitor,

        AudioConfiguration,

        /// <summary>
        /// Models / Channel Strip-style plugin processors.
        /// </summary>
        BusComp,

        /// <summary>
        /// Dynamic EQ
        /// </summary>
        DynamicEq,
        /// <summary>
        /// Personality tile ordering
        /// </summary>
        DawControlTileOrdering,

        /// <summary>
        /// Input Channel 2
        /// </summary>
        Input2,

        /// <summary>
        /// Large Fader image and metadata
        /// </summary>
        LargeFader,

        /// <summary>
        /// Fader image and metadata
        /// </summary>
        SmallFader,

        /// <summary>
        /// Large Fader Panning
        /// </summary>
        LargeFaderPanning,

        /// <summary>
        /// Small Fader Panning
        /// </summary>
        SmallFaderPanning,

        /// <summary>
        /// Large Fader Path Mute
        /// </summary>
        LargeFaderPathMute,

        /// <summary>
        /// Small Fader Path Mute
        /// </summary>
        SmallFaderPathMute,

        /// <summary>
        /// Large Fader Labels
        /// </summary>
        LargeFaderLabels,

        /// <summary>
        /// Small Fader Labels
        /// </summary>
        SmallFaderLabels,

        /// <summary>
        /// Large Fader Insert
        /// </summary>
        LargeFaderInsert,

        /// <summary>
        /// Small Fader Insert
        /// </summary>
        SmallFaderInsert,

        /// <summary>
        /// Large Fader Output
        /// </summary>
        LargeFaderOutput,

        /// <summary>
        /// Small Fader Output
        /// </summary>
        SmallFaderOutput,

        /// <summary>
        /// Use the provided controls for Mid-Side Decoding
        /// </summary>
        MSDecoder,

        /// <summary>
        /// Last member; new sections go after it so stored numbers keep their meaning.
        /// </summary>
        PathLink,
    }
}
