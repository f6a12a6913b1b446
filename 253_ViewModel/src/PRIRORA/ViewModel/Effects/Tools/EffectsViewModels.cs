/*
 * Groups six LED switch controls and a progress meter into one container, and works out a total
 * program length in milliseconds from a set of flag segments. The constructor creates every child
 * and stores it in its property. LoadInScope then hands those instances to the assigner scope
 * under fixed control names, so it must run after construction. The main-menu subclass adds an
 * align-level display value, reports a fixed rack type, and extends LoadInScope to bind that extra
 * value after the base controls are built.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;
using PRIRORA.AssignerLib;
using PRIRORA.MeterSlotsLib;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.ViewModel;
using PRIRORA.UtilsLib;

namespace PRIRORA.ViewModel.Effects.Tools
{
    public class BlitsGeneratorViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        /// <summary>
        /// Maps each single segment flag to its duration and sums the durations of any combination
        /// of flags.
        /// </summary>
        public static class SegmentInfo
        {
            /// <summary>
            /// Each member is a distinct power of two, so segments combine with the | operator and
            /// are tested independently with &amp;.
            /// </summary>
            [Flags]
            public enum SegmentOption
            {
                Ident51 = 1,
               IdentStereo = 2,
                IdentPhaseCheck = 4,
            }

            /// <summary>
            /// Holds the duration for each single flag only; combined values are never used as
            /// keys, because GetProgramLength looks up one flag at a time.
            /// </summary>
            private static readonly Dictionary<SegmentOption, int> DurationDictionary = new Dictionary<SegmentOption, int>
                                                                                            {
                                                                                                {SegmentOption.Ident51, 4800},
                                                                                                {SegmentOption.IdentStereo, 5400},
                                                                                                {SegmentOption.IdentPhaseCheck, 3200},
                                                                                            };
            
            /// <summary>
            /// Each flag is tested on its own and its duration is added when set. Unset flags and
            /// unknown bits add nothing, so an empty option set returns 0. For example, Ident51 |
            /// IdentPhaseCheck gives 4800 + 3200 = 8000.
            /// </summary>
            public static int GetProgramLength(SegmentOption options)
            {
                int progLengthMs = 0;

                if ((options & SegmentOption.Ident51) != 0)
                {
                    progLengthMs += DurationDictionary[SegmentOption.Ident51];
                }

                if ((options & SegmentOption.IdentStereo) != 0)
                {
                    progLengthMs += DurationDictionary[SegmentOption.IdentStereo];
                }

                if ((options & SegmentOption.IdentPhaseCheck) != 0)
                {
                    progLengthMs += DurationDictionary[SegmentOption.IdentPhaseCheck];
                }

                return progLengthMs;
            }
        }

        #region Properties

        /// <summary>
        /// Only the constructor sets this, and it uses the full segment set.
        /// </summary>
        private int _programLength;
        public int ProgramLength
        {
            get { return _programLength; }
            private set { _programLength = value; }
        }

        private LedSwitchAssignerControlViewModel _ident51;
        public LedSwitchAssignerControlViewModel Ident51
        {
            get { return _ident51; }
            private set { _ident51 = value; }
        }

        private LedSwitchAssignerControlViewModel _identStereo;
        public LedSwitchAssignerControlViewModel IdentStereo
        {
            get { return _identStereo; }
            private set { _identStereo = value; }
        }

        private LedSwitchAssignerControlViewModel _phaseCheck;
        public LedSwitchAssignerControlViewModel PhaseCheck
        {
            get { return _phaseCheck; }
            private set { _phaseCheck = value; }
        }

        private LedSwitchAssignerControlViewModel _loop;
        public LedSwitchAssignerControlViewModel Loop
        {
            get { return _loop; }
            private set { _loop = value; }
        }

        private LedSwitchAssignerControlViewModel _generate;
        public LedSwitchAssignerControlViewModel Generate
        {
            get { return _generate; }
            private set { _generate = value; }
        }

        private LedSwitchAssignerControlViewModel _reset;
        public LedSwitchAssignerControlViewModel Reset
        {
            get { return _reset; }
            private set { _reset = value; }
        }

        private MeterViewModel _progressMeter;
        public MeterViewModel ProgressMeter
        {
            get { return _progressMeter; }
            private set { _progressMeter = value; }
        }
#endregion
        #region Constructor
        public BlitsGeneratorViewModel()
        {
            // All three segments are set, so the length is 4800 + 5400 + 3200 = 13400.
            ProgramLength = SegmentInfo.GetProgramLength(SegmentInfo.SegmentOption.Ident51 | SegmentInfo.SegmentOption.IdentStereo | SegmentInfo.SegmentOption.IdentPhaseCheck);
            // Each assignment inside the argument list stores the new control in its property and
            // also passes it to AddChildren. This means the properties are already filled when the
            // base container registers them.
            base.AddChildren(Ident51 = new LedSwitchAssignerControlViewModel(),
                             IdentStereo = new LedSwitchAssignerControlViewModel(),
                             PhaseCheck = new LedSwitchAssignerControlViewModel(),
                             Loop = new LedSwitchAssignerControlViewModel(),
                             Generate = new LedSwitchAssignerControlViewModel(),
                             Reset = new LedSwitchAssignerControlViewModel(),
                             ProgressMeter = new MeterViewModel());
        }
        #endregion
        #region ILoadsInAssignerScope Members

        /// <summary>
        /// The child instances are used as dictionary keys, so they must already exist, which the
        /// constructor ensures. The strings are the control names the scope builds them under. The
        /// method is virtual so the subclass can add bindings after these.
        /// </summary>
        public virtual void LoadInScope(AssignerScope assignerScope)
        {
            assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
                                             {
                                                 {Ident51, "Gen51"},
                                                 {IdentStereo, "GenStereo"},
                                                 {PhaseCheck, "GenPhaseCheck"},
                                                 {Loop, "Loop"},
                                                 {Generate, "Generate"},
                                                 {Reset, "ResetSequence"},
                                                 {ProgressMeter, "ProgressMeter"},
                                             });
        }

        #endregion
    }
    /// <summary>
    /// A generator variant that also carries an align-level value.
    /// </summary>
    public class MainMenuBlitsGeneratorViewModel : BlitsGeneratorViewModel
     {
         #region Constructor
         public MainMenuBlitsGeneratorViewModel()
         {
             // The base constructor has already created the seven base children, so AlignLevel is
             // added after them.
             AddChildren(AlignLevel = new DisplayStringAndRealValueViewModel());
         }
         #endregion

        /// <summary>
        /// Always reports the generator rack type; this does not depend on any state.
        /// </summary>
        public EffectsRackType EffectType
             {
                get { return EffectsRackType.BlitsGenerator; }
            }

        private DisplayStringAndRealValueViewModel _alignLevel;

         public DisplayStringAndRealValueViewModel AlignLevel 
         {
             get { return _alignLevel; }
             private set { _alignLevel = value; }
         }

         /// <summary>
         /// The base call comes first so the seven base controls are built before AlignLevel is
         /// bound. AlignLevel is bound to separate names for its numeric value and its display
         /// string.
         /// </summary>
         public override void LoadInScope(AssignerScope assignerScope)
         {
             base.LoadInScope(assignerScope);
             
             AlignLevel.LoadInScope(assignerScope, "AlignLevel.Value", "AlignLevel.String");
         }
     }
}
