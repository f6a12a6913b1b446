/*
 * Holds two alternative tables of fixed start slots, the live one and the broadcast one, each
 * giving named entries the first slot of their range. The static constructor first sets every
 * field to the Generic sentinel. It then overwrites the live table's fields when
 * Options.Options.UsesLiveDsp is set, or else the broadcast table's fields when UsesBroadcastDsp
 * is set, and records that table's end in reasonCount. IsValidFixedRoute checks a route against
 * that end, so its answer depends on which table was chosen. The choice is made once, the first
 * time the class is touched, and then holds for the rest of the process.
 */
namespace PRIRORA.AudioEngineLib
{
    /// <summary>
    /// Callers read these as plain static fields, so any entry the chosen table does not list reads
    /// as Generic; no field can be assumed to hold a real slot.
    /// </summary>
    public class FixedRoutes
    {
        /// <summary>
        /// Sentinel given to every field before a table is applied. It is far above both table ends
        /// (17136 and 34016), so IsValidFixedRoute rejects it, which lets callers tell an entry the
        /// active table leaves out from a real slot.
        /// </summary>
        private const int Generic = 16777215;
        /// <summary>
        /// 0 in both tables, and so the lowest valid route whenever a table is active; with neither
        /// flag set it stays Generic.
        /// </summary>
        public static readonly int SILENCE;
        /// <summary>
        /// Live table only (16); the broadcast table leaves it at Generic and sets
        /// GENERATOR_PLUS_START_SLOT.
        /// </summary>
        public static readonly int GENERATOR_START_SLOT;
        /// <summary>
        /// Broadcast table only (22752).
        /// </summary>
        public static readonly int GENERATOR_PLUS_START_SLOT;
        /// <summary>
        /// Live table only (112); the next live start, IO at 128, leaves it 16 slots.
        /// </summary>
        public static readonly int SELF_TEST_START_SLOT;
        /// <summary>
        /// First start after SILENCE in the broadcast table (16) but third in the live table (128).
        /// The gap to the next start is 2304 slots live (2432 − 128) and 4096 broadcast (4112 −
        /// 16).
        /// </summary>
        public static readonly int IO_START_SLOT;
        /// <summary>
        /// The gap to BUS is 2208 slots in the live table (4640 − 2432) and 4736 in the broadcast
        /// one (8848 − 4112).
        /// </summary>
        public static readonly int BUS_INPUT_ARRANGER_START_SLOT;
        public static readonly int BUS_START_SLOT;
        public static readonly int EQ_START_SLOT;
        /// <summary>
        /// Live table only, as are COMP_KEY, GATE and GATE_KEY. The four start 336 slots apart
        /// (5728, 6064, 6400, 6736), and FADER at 7072 closes the last gap.
        /// </summary>
        public static readonly int COMP_START_SLOT;
        public static readonly int COMP_KEY_START_SLOT;
        public static readonly int GATE_START_SLOT;
        public static readonly int GATE_KEY_START_SLOT;
        public static readonly int FADER_START_SLOT;
        public static readonly int LONG_DELAY_START_SLOT;
        /// <summary>
        /// Set in both tables, but the order of starts differs. Live puts FADER (7072) before ADDER
        /// (7808), while broadcast puts ADDER (9072) before FADER (12288), so a block's neighbour
        /// must be found by value, not by declaration order.
        /// </summary>
        public static readonly int ADDER_START_SLOT;
        public static readonly int ALLPASS_START_SLOT;
        public static readonly int GRAPHIC_EQ_START_SLOT;
        public static readonly int REVERB_START_SLOT;
        /// <summary>
        /// Its room differs per table: 464 slots live (to DEESSER at 9280) and 576 broadcast (to
        /// PARAMETRIC_EQ_6 at 27200).
        /// </summary>
        public static readonly int PARAMETRIC_EQ_10_START_SLOT;
        public static readonly int DEESSER_START_SLOT;
        public static readonly int DEESSER_SC_START_SLOT;
        public static readonly int BUS_COMP_START_SLOT;
        /// <summary>
        /// Live places this after BUS_COMP (9536 after 9408); broadcast reverses the pair (19008
        /// before 19184).
        /// </summary>
        public static readonly int BUS_COMP_SC_START_SLOT;
        /// <summary>
        /// Live table only (9664).
        /// </summary>
        public static readonly int LONG_SIMPLE_DELAY_START_SLOT;
        public static readonly int DYNAMIC_EQ_4_START_SLOT;
        public static readonly int DYNAMIC_EQ_4_SC_START_SLOT;
        public static readonly int CHORUS_VOCAL_START_SLOT;
        public static readonly int CHORUS_GUITAR_START_SLOT;
        public static readonly int CHORUS_STEREO_START_SLOT;
        public static readonly int CHORUS_BANDSPLIT_START_SLOT;
        public static readonly int DENOISER_START_SLOT;
        public static readonly int PHASER_CLASSIC_START_SLOT;
        public static readonly int FLANGER_CLASSIC_START_SLOT;
        public static readonly int FLANGER_ENVELOPE_START_SLOT;
        public static readonly int FLANGER_BANDSPLIT_START_SLOT;
        public static readonly int FLANGER_PANNING_START_SLOT;
        /// <summary>
        /// Live table only; its start at 10592 is 16 slots below LISTEN_MIC_COMP at 10608.
        /// </summary>
        public static readonly int MULTI_6_TAP_DELAY_START_SLOT;

        public static readonly int LISTEN_MIC_COMP_START_SLOT;           /* Mic Compressor */
        public static readonly int LISTEN_MIC_COMP_SC_START_SLOT;        /* Mic Compressor side-chain */
        public static readonly int PITCH_SHIFTER_START_SLOT;
        public static readonly int VHD_START_SLOT;

        public static readonly int TRANSIENT_SHAPER_START_SLOT;
        public static readonly int TRANSIENT_SHAPER_SOLO_START_SLOT;
        public static readonly int ENHANCER_START_SLOT;
        public static readonly int FFT_ANALYSER_START_SLOT;
        public static readonly int REVERB_GATED_START_SLOT;
        /// <summary>
        /// Live table only (11280); the broadcast table leaves it at Generic.
        /// </summary>
        public static readonly int REVERB_HALL_ORIGINAL_START_SLOT;
        public static readonly int REVERB_PLATE_START_SLOT;
        public static readonly int FENLEDEX_METER_START_SLOT;
        /// <summary>
        /// Live table only; its start at 11456 is 1296 slots below the next live start, DRAW_EQ at
        /// 12752.
        /// </summary>
        public static readonly int AUTO_GAIN_START_SLOT;

        public static readonly int DRAW_EQ_START_SLOT;
        public static readonly int MULTI_BAND_COMP_START_SLOT;
        public static readonly int MULTI_BAND_COMP_SC_START_SLOT;
        public static readonly int RACK_GATE_START_SLOT;
        public static readonly int RACK_GATE_KEY_START_SLOT;
        public static readonly int REVERB_DEGEN_START_SLOT;
        public static readonly int LISSAJOUS_PHASE_SCOPE_START_SLOT;
        public static readonly int JELLYFISH_PHASE_SCOPE_START_SLOT;

        public static readonly int AMP_CAB_START_SLOT;
        public static readonly int BASS_AMP_START_SLOT;
        public static readonly int TAPE_ECHO_START_SLOT;

        public static readonly int DYNAMIC_EQ_2_START_SLOT;
        public static readonly int DYNAMIC_EQ_2_SC_START_SLOT;
        public static readonly int DYNAMIC_EQ_1_START_SLOT;
        public static readonly int DYNAMIC_EQ_1_SC_START_SLOT;
        /// <summary>
        /// Live table only, as is MULTI_2_TAP_DELAY_START_SLOT; they start 16 slots apart at 13888
        /// and 13904.
        /// </summary>
        public static readonly int MULTI_4_TAP_DELAY_START_SLOT;
        public static readonly int MULTI_2_TAP_DELAY_START_SLOT;
        public static readonly int SHORT_SIMPLE_DELAY_START_SLOT;
        public static readonly int REVERB_RECORDING_ROOM_START_SLOT;
        public static readonly int REVERB_STADIUM_START_SLOT;
        public static readonly int REVERB_CATHEDRAL_START_SLOT;
        public static readonly int REVERB_TIGHT_START_SLOT;
        public static readonly int REVERB_AMBIENT_START_SLOT;
        public static readonly int PARAMETRIC_EQ_6_START_SLOT;
        /// <summary>
        /// The live gaps for the three M_EQ entries are 480, 352 and 272 slots, and the broadcast
        /// gaps are 576, 576 and 480, so sizes cannot be carried from one table to the other.
        /// </summary>
        public static readonly int M_EQ_8_START_SLOT;
        public static readonly int M_EQ_16_START_SLOT;
        public static readonly int M_EQ_24_START_SLOT;
        public static readonly int PING_PONG_START_SLOT;

        public static readonly int STEREO_MONITOR_START_SLOT;
        public static readonly int MULTI_FORMAT_MONITOR_START_SLOT;
        public static readonly int AUTO_BPM_START_SLOT;
        /// <summary>
        /// Starts 16 slots after AUTO_BPM in both tables (16624 after 16608, 18832 after 18816).
        /// </summary>
        public static readonly int AUTO_BPM_SOLO_START_SLOT;
        /// <summary>
        /// Broadcast table only, like the other DYNAMICS1 and DYNAMICS2 entries. The six start 400
        /// slots apart, from 15088 to 17088, with MONITOR_SECTION at 17488 after them.
        /// </summary>
        public static readonly int DYNAMICS1_START_SLOT;
        public static readonly int DYNAMICS1_COMP_KEY_START_SLOT;
        public static readonly int DYNAMICS1_GATE_KEY_START_SLOT;
        public static readonly int DYNAMICS2_START_SLOT;
        public static readonly int DYNAMICS2_COMP_KEY_START_SLOT;
        public static readonly int DYNAMICS2_GATE_KEY_START_SLOT;
        /// <summary>
        /// Broadcast table only (10688).
        /// </summary>
        public static readonly int AUTO_FADER_START_SLOT;
        /// <summary>
        /// Broadcast table only, as is STUDIO_MONITOR_START_SLOT (17488 and 17568).
        /// </summary>
        public static readonly int MONITOR_SECTION_START_SLOT;
        public static readonly int STUDIO_MONITOR_START_SLOT;
        /// <summary>
        /// This entry and the nine after it, through SUMMER_SOLO_START_SLOT, are set only by the
        /// broadcast table.
        /// </summary>
        public static readonly int BLITS_GENERATOR_START_SLOT;
        public static readonly int STEREO_IDENT_GENERATOR_START_SLOT;
        public static readonly int UP_MIXER_START_SLOT;
        public static readonly int DOWN_MIXER_START_SLOT;
        public static readonly int SHORT_BASIC_DELAY_START_SLOT;
        public static readonly int LONG_BASIC_DELAY_START_SLOT;
        public static readonly int LOUDNESS_METER_START_SLOT;
        public static readonly int TRUE_PEAK_METER_START_SLOT;
        public static readonly int SUMMER_START_SLOT;
        public static readonly int SUMMER_SOLO_START_SLOT;
        /// <summary>
        /// Live table only (16640).
        /// </summary>
        public static readonly int SUB_SYNTH_START_SLOT;
        public static readonly int AMBISONICS_ENCODER_START_SLOT;
        public static readonly int AMBISONICS_DECODER_START_SLOT;
        public static readonly int AMBISONICS_DECODER_2_START_SLOT;
        /// <summary>
        /// Live table only, as is TF_ANALYSER_START_SLOT (16720 and 16912).
        /// </summary>
        public static readonly int AUTO_PAN_START_SLOT;
        public static readonly int TF_ANALYSER_START_SLOT;
        /// <summary>
        /// Broadcast table only (17600).
        /// </summary>
        public static readonly int AMBISONICS_TRANSCODER_START_SLOT;
        /// <summary>
        /// Broadcast table only (31152).
        /// </summary>
        public static readonly int BBC_PPM_START_SLOT;
        public static readonly int SIGNAL_DETECTOR_START_SLOT;
        /// <summary>
        /// Broadcast table only, as is MATRIX_MIXER_START_SLOT (31200 and 32288).
        /// </summary>
        public static readonly int BINAURAL_RENDERER_START_SLOT;
        public static readonly int MATRIX_MIXER_START_SLOT;
        /// <summary>
        /// Live table only (16944).
        /// </summary>
        public static readonly int BLITZER_START_SLOT;
        /// <summary>
        /// Live table only, like both PSE side-chain entries; the three start 48 slots apart
        /// (16992, 17040, 17088), and the last ends at the live reasonCount of 17136.
        /// </summary>
        public static readonly int PSE_START_SLOT;
        public static readonly int PSE_XPDR_SC_START_SLOT;
        public static readonly int PSE_DUCK_SC_START_SLOT;
        /// <summary>
        /// Broadcast table only, as is LT_RT_DECODER_START_SLOT; they are the last two broadcast
        /// starts (32864 and 33440).
        /// </summary>
        public static readonly int LT_RT_DOWNMIXER_START_SLOT;
        public static readonly int LT_RT_DECODER_START_SLOT;


        /// <summary>
        /// One past the highest slot of the active table (17136 live, 34016 broadcast) and the
        /// exclusive bound in IsValidFixedRoute. It keeps its default of 0 when neither flag is
        /// set, so then no route is valid.
        /// </summary>
        private static readonly int reasonCount;

        /// <summary>
        /// Runs once, before the first access to any member. Each field is written at most twice,
        /// first with Generic and then with the chosen table's value, and the readonly fields
        /// cannot change afterwards.
        /// </summary>
        static FixedRoutes()
        {
            // Every field starts at Generic, so an entry the chosen table leaves out is not left
            // at 0, which would equal SILENCE and pass IsValidFixedRoute.
            SILENCE = Generic;
            GENERATOR_START_SLOT = Generic;
            GENERATOR_PLUS_START_SLOT = Generic;
            SELF_TEST_START_SLOT = Generic;
            IO_START_SLOT = Generic;
            BUS_INPUT_ARRANGER_START_SLOT = Generic;
            BUS_START_SLOT = Generic;
            EQ_START_SLOT = Generic;
            COMP_START_SLOT = Generic;
            COMP_KEY_START_SLOT = Generic;
            GATE_START_SLOT = Generic;
            GATE_KEY_START_SLOT = Generic;
            FADER_START_SLOT = Generic;
            LONG_DELAY_START_SLOT = Generic;
            ADDER_START_SLOT = Generic;
            ALLPASS_START_SLOT = Generic;
            GRAPHIC_EQ_START_SLOT = Generic;
            REVERB_START_SLOT = Generic;
            PARAMETRIC_EQ_10_START_SLOT = Generic;
            DEESSER_START_SLOT = Generic;
            DEESSER_SC_START_SLOT = Generic;
            BUS_COMP_START_SLOT = Generic;
            BUS_COMP_SC_START_SLOT = Generic;
            LONG_SIMPLE_DELAY_START_SLOT = Generic;
            DYNAMIC_EQ_4_START_SLOT = Generic;
            DYNAMIC_EQ_4_SC_START_SLOT = Generic;
            CHORUS_VOCAL_START_SLOT = Generic;
            CHORUS_GUITAR_START_SLOT = Generic;
            CHORUS_STEREO_START_SLOT = Generic;
            CHORUS_BANDSPLIT_START_SLOT = Generic;
            DENOISER_START_SLOT = Generic;
            PHASER_CLASSIC_START_SLOT = Generic;
            FLANGER_CLASSIC_START_SLOT = Generic;
            FLANGER_ENVELOPE_START_SLOT = Generic;
            FLANGER_BANDSPLIT_START_SLOT = Generic;
            FLANGER_PANNING_START_SLOT = Generic;
            MULTI_6_TAP_DELAY_START_SLOT = Generic;
            LISTEN_MIC_COMP_START_SLOT = Generic;
            LISTEN_MIC_COMP_SC_START_SLOT = Generic;
            PITCH_SHIFTER_START_SLOT = Generic;
            VHD_START_SLOT = Generic;
            TRANSIENT_SHAPER_START_SLOT = Generic;
            TRANSIENT_SHAPER_SOLO_START_SLOT = Generic;
            ENHANCER_START_SLOT = Generic;
            FFT_ANALYSER_START_SLOT = Generic;
            REVERB_GATED_START_SLOT = Generic;
            REVERB_HALL_ORIGINAL_START_SLOT = Generic;
            REVERB_PLATE_START_SLOT = Generic;
            FENLEDEX_METER_START_SLOT = Generic;
            AUTO_GAIN_START_SLOT = Generic;
            DRAW_EQ_START_SLOT = Generic;
            MULTI_BAND_COMP_START_SLOT = Generic;
            MULTI_BAND_COMP_SC_START_SLOT = Generic;
            RACK_GATE_START_SLOT = Generic;
            RACK_GATE_KEY_START_SLOT = Generic;
            REVERB_DEGEN_START_SLOT = Generic;
            LISSAJOUS_PHASE_SCOPE_START_SLOT = Generic;
            JELLYFISH_PHASE_SCOPE_START_SLOT = Generic;
            AMP_CAB_START_SLOT = Generic;
            BASS_AMP_START_SLOT = Generic;
            TAPE_ECHO_START_SLOT = Generic;
            DYNAMIC_EQ_2_START_SLOT = Generic;
            DYNAMIC_EQ_2_SC_START_SLOT = Generic;
            DYNAMIC_EQ_1_START_SLOT = Generic;
            DYNAMIC_EQ_1_SC_START_SLOT = Generic;
            MULTI_4_TAP_DELAY_START_SLOT = Generic;
            MULTI_2_TAP_DELAY_START_SLOT = Generic;
            SHORT_SIMPLE_DELAY_START_SLOT = Generic;
            REVERB_RECORDING_ROOM_START_SLOT = Generic;
            REVERB_STADIUM_START_SLOT = Generic;
            REVERB_CATHEDRAL_START_SLOT = Generic;
            REVERB_TIGHT_START_SLOT = Generic;
            REVERB_AMBIENT_START_SLOT = Generic;
            PARAMETRIC_EQ_6_START_SLOT = Generic;
            M_EQ_8_START_SLOT = Generic;
            M_EQ_16_START_SLOT = Generic;
            M_EQ_24_START_SLOT = Generic;
            PING_PONG_START_SLOT = Generic;
            STEREO_MONITOR_START_SLOT = Generic;
            MULTI_FORMAT_MONITOR_START_SLOT = Generic;
            AUTO_BPM_START_SLOT = Generic;
            AUTO_BPM_SOLO_START_SLOT = Generic;
            DYNAMICS1_START_SLOT = Generic;
            DYNAMICS1_COMP_KEY_START_SLOT = Generic;
            DYNAMICS1_GATE_KEY_START_SLOT = Generic;
            DYNAMICS2_START_SLOT = Generic;
            DYNAMICS2_COMP_KEY_START_SLOT = Generic;
            DYNAMICS2_GATE_KEY_START_SLOT = Generic;
            AUTO_FADER_START_SLOT = Generic;
            MONITOR_SECTION_START_SLOT = Generic;
            STUDIO_MONITOR_START_SLOT = Generic;
            BLITS_GENERATOR_START_SLOT = Generic;
            STEREO_IDENT_GENERATOR_START_SLOT = Generic;
            UP_MIXER_START_SLOT = Generic;
            DOWN_MIXER_START_SLOT = Generic;
            SHORT_BASIC_DELAY_START_SLOT = Generic;
            LONG_BASIC_DELAY_START_SLOT = Generic;
            LOUDNESS_METER_START_SLOT = Generic;
            TRUE_PEAK_METER_START_SLOT = Generic;
            SUMMER_START_SLOT = Generic;
            SUMMER_SOLO_START_SLOT = Generic;
            SUB_SYNTH_START_SLOT = Generic;
            AMBISONICS_ENCODER_START_SLOT = Generic;
            AMBISONICS_DECODER_START_SLOT = Generic;
            AMBISONICS_DECODER_2_START_SLOT = Generic;
            AUTO_PAN_START_SLOT = Generic;
            TF_ANALYSER_START_SLOT = Generic;
            AMBISONICS_TRANSCODER_START_SLOT = Generic;
            BBC_PPM_START_SLOT = Generic;
            SIGNAL_DETECTOR_START_SLOT = Generic;
            BINAURAL_RENDERER_START_SLOT = Generic;
            MATRIX_MIXER_START_SLOT = Generic;
            BLITZER_START_SLOT = Generic;
            PSE_START_SLOT = Generic;
            PSE_XPDR_SC_START_SLOT = Generic;
            PSE_DUCK_SC_START_SLOT = Generic;
            LT_RT_DOWNMIXER_START_SLOT = Generic;
            LT_RT_DECODER_START_SLOT = Generic;

            // The live flag is tested first, so if both flags are set the live table wins and
            // UsesBroadcastDsp is never read.
            if (Options.Options.UsesLiveDsp)
            {
                // Starts here rise strictly in declaration order and are all multiples of 16. A
                // block's room is the gap to the next start; for example, DEESSER at 9280 to
                // DEESSER_SC at 9344 gives 64 slots.
                SILENCE = 0;
                GENERATOR_START_SLOT = 16;
                SELF_TEST_START_SLOT = 112;
                IO_START_SLOT = 128;
                BUS_INPUT_ARRANGER_START_SLOT = 2432;
                BUS_START_SLOT = 4640;
                EQ_START_SLOT = 5008;
                COMP_START_SLOT = 5728;
                COMP_KEY_START_SLOT = 6064;
                GATE_START_SLOT = 6400;
                GATE_KEY_START_SLOT = 6736;
                FADER_START_SLOT = 7072;
                LONG_DELAY_START_SLOT = 7440;
                ADDER_START_SLOT = 7808;
                ALLPASS_START_SLOT = 8176;
                GRAPHIC_EQ_START_SLOT = 8544;
                REVERB_START_SLOT = 8752;
                PARAMETRIC_EQ_10_START_SLOT = 8816;
                DEESSER_START_SLOT = 9280;
                DEESSER_SC_START_SLOT = 9344;
                BUS_COMP_START_SLOT = 9408;
                BUS_COMP_SC_START_SLOT = 9536;
                LONG_SIMPLE_DELAY_START_SLOT = 9664;
                DYNAMIC_EQ_4_START_SLOT = 9696;
                DYNAMIC_EQ_4_SC_START_SLOT = 9744;
                CHORUS_VOCAL_START_SLOT = 9792;
                CHORUS_GUITAR_START_SLOT = 9856;
                CHORUS_STEREO_START_SLOT = 9936;
                CHORUS_BANDSPLIT_START_SLOT = 10016;
                DENOISER_START_SLOT = 10112;
                PHASER_CLASSIC_START_SLOT = 10144;
                FLANGER_CLASSIC_START_SLOT = 10208;
                FLANGER_ENVELOPE_START_SLOT = 10336;
                FLANGER_BANDSPLIT_START_SLOT = 10432;
                FLANGER_PANNING_START_SLOT = 10464;
                MULTI_6_TAP_DELAY_START_SLOT = 10592;
                LISTEN_MIC_COMP_START_SLOT = 10608;
                LISTEN_MIC_COMP_SC_START_SLOT = 10688;
                PITCH_SHIFTER_START_SLOT = 10768;
                VHD_START_SLOT = 10832;
                TRANSIENT_SHAPER_START_SLOT = 10944;
                TRANSIENT_SHAPER_SOLO_START_SLOT = 11040;
                ENHANCER_START_SLOT = 11136;
                FFT_ANALYSER_START_SLOT = 11232;
                REVERB_GATED_START_SLOT = 11248;
                REVERB_HALL_ORIGINAL_START_SLOT = 11280;
                REVERB_PLATE_START_SLOT = 11296;
                FENLEDEX_METER_START_SLOT = 11360;
                AUTO_GAIN_START_SLOT = 11456;
                DRAW_EQ_START_SLOT = 12752;
                MULTI_BAND_COMP_START_SLOT = 13104;
                MULTI_BAND_COMP_SC_START_SLOT = 13168;
                RACK_GATE_START_SLOT = 13232;
                RACK_GATE_KEY_START_SLOT = 13312;
                REVERB_DEGEN_START_SLOT = 13392;
                LISSAJOUS_PHASE_SCOPE_START_SLOT = 13440;
                JELLYFISH_PHASE_SCOPE_START_SLOT = 13472;
                AMP_CAB_START_SLOT = 13584;
                BASS_AMP_START_SLOT = 13616;
                TAPE_ECHO_START_SLOT = 13648;
                DYNAMIC_EQ_2_START_SLOT = 13664;
                DYNAMIC_EQ_2_SC_START_SLOT = 13712;
                DYNAMIC_EQ_1_START_SLOT = 13760;
                DYNAMIC_EQ_1_SC_START_SLOT = 13824;
                MULTI_4_TAP_DELAY_START_SLOT = 13888;
                MULTI_2_TAP_DELAY_START_SLOT = 13904;
                SHORT_SIMPLE_DELAY_START_SLOT = 13920;
                REVERB_RECORDING_ROOM_START_SLOT = 14000;
                REVERB_STADIUM_START_SLOT = 14048;
                REVERB_CATHEDRAL_START_SLOT = 14080;
                REVERB_TIGHT_START_SLOT = 14112;
                REVERB_AMBIENT_START_SLOT = 14160;
                PARAMETRIC_EQ_6_START_SLOT = 14208;
                M_EQ_8_START_SLOT = 14720;
                M_EQ_16_START_SLOT = 15200;
                M_EQ_24_START_SLOT = 15552;
                PING_PONG_START_SLOT = 15824;
                STEREO_MONITOR_START_SLOT = 15872;
                MULTI_FORMAT_MONITOR_START_SLOT = 16272;
                AUTO_BPM_START_SLOT = 16608;
                AUTO_BPM_SOLO_START_SLOT = 16624;
                SUB_SYNTH_START_SLOT = 16640;
                AUTO_PAN_START_SLOT = 16720;
                TF_ANALYSER_START_SLOT = 16912;
                SIGNAL_DETECTOR_START_SLOT = 16928;
                BLITZER_START_SLOT = 16944;
                PSE_START_SLOT = 16992;
                PSE_XPDR_SC_START_SLOT = 17040;
                PSE_DUCK_SC_START_SLOT = 17088;
                // 48 past the last live start (PSE_DUCK_SC at 17088).
                reasonCount = 17136;
            }
            else if (Options.Options.UsesBroadcastDsp)
            {
                // These starts do not follow field-declaration order, though they still rise
                // strictly from top to bottom and are all multiples of 16; for example,
                // BUS_COMP_SC at 19008 comes before BUS_COMP at 19184.
                SILENCE = 0;
                IO_START_SLOT = 16;
                BUS_INPUT_ARRANGER_START_SLOT = 4112;
                BUS_START_SLOT = 8848;
                ADDER_START_SLOT = 9072;
                AUTO_FADER_START_SLOT = 10688;
                FADER_START_SLOT = 12288;
                EQ_START_SLOT = 13088;
                LONG_DELAY_START_SLOT = 14688;
                DYNAMICS1_START_SLOT = 15088;
                DYNAMICS1_COMP_KEY_START_SLOT = 15488;
                DYNAMICS1_GATE_KEY_START_SLOT = 15888;
                DYNAMICS2_START_SLOT = 16288;
                DYNAMICS2_COMP_KEY_START_SLOT = 16688;
                DYNAMICS2_GATE_KEY_START_SLOT = 17088;
                MONITOR_SECTION_START_SLOT = 17488;
                STUDIO_MONITOR_START_SLOT = 17568;
                AMBISONICS_TRANSCODER_START_SLOT = 17600;
                ALLPASS_START_SLOT = 18176;
                AMP_CAB_START_SLOT = 18752;
                AUTO_BPM_START_SLOT = 18816;
                AUTO_BPM_SOLO_START_SLOT = 18832;
                BASS_AMP_START_SLOT = 18848;
                BLITS_GENERATOR_START_SLOT = 18912;
                BUS_COMP_SC_START_SLOT = 19008;
                BUS_COMP_START_SLOT = 19184;
                CHORUS_BANDSPLIT_START_SLOT = 19360;
                CHORUS_GUITAR_START_SLOT = 19488;
                CHORUS_STEREO_START_SLOT = 19616;
                CHORUS_VOCAL_START_SLOT = 19744;
                DEESSER_START_SLOT = 19840;
                DEESSER_SC_START_SLOT = 19968;
                DENOISER_START_SLOT = 20096;
                DOWN_MIXER_START_SLOT = 20144;
                DRAW_EQ_START_SLOT = 20912;
                DYNAMIC_EQ_1_START_SLOT = 21488;
                DYNAMIC_EQ_1_SC_START_SLOT = 21584;
                DYNAMIC_EQ_2_START_SLOT = 21680;
                DYNAMIC_EQ_2_SC_START_SLOT = 21760;
                DYNAMIC_EQ_4_START_SLOT = 21840;
                DYNAMIC_EQ_4_SC_START_SLOT = 21904;
                ENHANCER_START_SLOT = 21968;
                FFT_ANALYSER_START_SLOT = 22192;
                FLANGER_BANDSPLIT_START_SLOT = 22224;
                FLANGER_CLASSIC_START_SLOT = 22272;
                FLANGER_ENVELOPE_START_SLOT = 22432;
                FLANGER_PANNING_START_SLOT = 22592;
                GENERATOR_PLUS_START_SLOT = 22752;
                GRAPHIC_EQ_START_SLOT = 22848;
                JELLYFISH_PHASE_SCOPE_START_SLOT = 23248;
                LISSAJOUS_PHASE_SCOPE_START_SLOT = 23488;
                LISTEN_MIC_COMP_START_SLOT = 23520;
                LISTEN_MIC_COMP_SC_START_SLOT = 23680;
                LONG_BASIC_DELAY_START_SLOT = 23840;
                LOUDNESS_METER_START_SLOT = 23872;
                M_EQ_8_START_SLOT = 24192;
                M_EQ_16_START_SLOT = 24768;
                M_EQ_24_START_SLOT = 25344;
                MULTI_BAND_COMP_START_SLOT = 25824;
                MULTI_BAND_COMP_SC_START_SLOT = 25936;
                MULTI_FORMAT_MONITOR_START_SLOT = 26048;
                PARAMETRIC_EQ_10_START_SLOT = 26624;
                PARAMETRIC_EQ_6_START_SLOT = 27200;
                PHASER_CLASSIC_START_SLOT = 27776;
                PING_PONG_START_SLOT = 27888;
                PITCH_SHIFTER_START_SLOT = 27936;
                RACK_GATE_START_SLOT = 28000;
                RACK_GATE_KEY_START_SLOT = 28160;
                REVERB_AMBIENT_START_SLOT = 28320;
                REVERB_CATHEDRAL_START_SLOT = 28352;
                REVERB_DEGEN_START_SLOT = 28384;
                REVERB_GATED_START_SLOT = 28432;
                REVERB_PLATE_START_SLOT = 28464;
                REVERB_RECORDING_ROOM_START_SLOT = 28512;
                REVERB_STADIUM_START_SLOT = 28544;
                REVERB_START_SLOT = 28576;
                REVERB_TIGHT_START_SLOT = 28640;
                SHORT_BASIC_DELAY_START_SLOT = 28672;
                SHORT_SIMPLE_DELAY_START_SLOT = 28720;
                FENLEDEX_METER_START_SLOT = 28736;
                STEREO_IDENT_GENERATOR_START_SLOT = 28832;
                STEREO_MONITOR_START_SLOT = 29024;
                SUMMER_START_SLOT = 29216;
                SUMMER_SOLO_START_SLOT = 29312;
                TAPE_ECHO_START_SLOT = 29408;
                TRANSIENT_SHAPER_START_SLOT = 29424;
                TRANSIENT_SHAPER_SOLO_START_SLOT = 29648;
                TRUE_PEAK_METER_START_SLOT = 29872;
                UP_MIXER_START_SLOT = 30448;
                VHD_START_SLOT = 31024;
                BBC_PPM_START_SLOT = 31152;
                SIGNAL_DETECTOR_START_SLOT = 31184;
                BINAURAL_RENDERER_START_SLOT = 31200;
                MATRIX_MIXER_START_SLOT = 32288;
                LT_RT_DOWNMIXER_START_SLOT = 32864;
                LT_RT_DECODER_START_SLOT = 33440;
                // 576 past the last broadcast start (LT_RT_DECODER at 33440), the same as the gap
                // between the two LT_RT entries.
                reasonCount = 34016;
            }
        }

        /// <summary>
        /// Instances carry no state, and every value lives on the type, so no instance is needed to
        /// read the tables.
        /// </summary>
        public FixedRoutes()
        {
        }

        /// <summary>
        /// True for 0 up to reasonCount − 1 under the active table. For example, 17136 fails under
        /// the live table but passes under the broadcast one, and Generic always fails because it
        /// exceeds both ends. Negative routes are rejected first.
        /// </summary>
        public static bool IsValidFixedRoute(int route)
        {
            return (route >= 0) && (route < reasonCount);
        }

    }

}
