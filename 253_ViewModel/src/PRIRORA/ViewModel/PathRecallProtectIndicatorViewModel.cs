/*
 * Turns a recall-protect filter received through HandleDisplay into boolean properties for
 * binding, one per section plus four that combine pairs of sections. Each section flag reads true
 * only when a filter is stored, the output is valid and the filter holds true for that section. A
 * new filter raises change notifications only for sections whose value differs from the stored
 * one, or for all protectable sections on the first filter. A change in output validity
 * re-announces every flag, because every flag depends on it.
 */
using PRIRORA.UIFramework.Assigner;
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes;

namespace PRIRORA.ViewModel
{
    public class PathRecallProtectIndicatorViewModel : AssignerControlViewModel
    {
        /// <summary>
        /// Last non-null filter received, kept by reference and replaced whole, never merged. While
        /// it is null every flag reads false.
        /// </summary>
        private IDictionary<AutoSection, bool> recallProtectFilter;
        public PathRecallProtectIndicatorViewModel()
        {
            // RecallProtect reads OutputValid, so without this handler bound views would keep
            // stale flags when validity changes.
            this.OutputValidityChanged += PathRecallProtectIndicatorViewModel_OutputValidityChanged;
        }

        public bool FaderRecallProtected
        {
            get { return RecallProtect(AutoSection.Fader); }
        }
        public bool Fader2RecallProtected
        {
            get { return RecallProtect(AutoSection.Fader2); }
        }
        public bool InputRecallProtected
        {
            get { return RecallProtect(AutoSection.Input); }
        }
        public bool PathMuteRecallProtected
        {
            get { return RecallProtect(AutoSection.PathMute); }
        }
        public bool PanningRecallProtected
        {
            get { return RecallProtect(AutoSection.Panning); }
        }
        public bool Dynamics1RecallProtected
        {
            get { return RecallProtect(AutoSection.Dynamics1); }
        }
        public bool Dynamics2RecallProtected
        {
            get { return RecallProtect(AutoSection.Dynamics2); }
        }
        public bool DelayRecallProtected
        {
            get { return RecallProtect(AutoSection.Delay); }
        }
        public bool EQRecallProtected
        {
            get { return RecallProtect(AutoSection.EQ); }
        }
        public bool FilterRecallProtected
        {
            get { return RecallProtect(AutoSection.Filter); }
        }
        public bool AllPassFilterRecallProtected
        {
            get { return RecallProtect(AutoSection.AllPassFilter); }
        }
        public bool CompressorRecallProtected
        {
            get { return RecallProtect(AutoSection.Compressor); }
        }
        public bool GateRecallProtected
        {
            get { return RecallProtect(AutoSection.Gate); }
        }
        /// <summary>
        /// Each combined flag is true when either of its two sections is protected, so it needs its
        /// own notification whenever a member changes.
        /// </summary>
        public bool CompGateRecallProtected
        {
            get { return CompressorRecallProtected || GateRecallProtected; }
        }
        public bool EQFilterRecallProtected
        {
            get { return EQRecallProtected || FilterRecallProtected; }
        }
        public bool DelayAllPassRecallProtected
        {
            get { return DelayRecallProtected || AllPassFilterRecallProtected; }
        }
        public bool FaderPathMuteRecallProtected
        {
            get { return FaderRecallProtected || PathMuteRecallProtected; }
        }

        void PathRecallProtectIndicatorViewModel_OutputValidityChanged(object sender, EventArgs e)
        {
            foreach (var item in Enum.GetValues(typeof(AutoSection)))
            {
                if (((AutoSection) item).AutomationRecallProtectable())
                {
                    // The property name is the enum member name plus a suffix, so AutoSection.EQ
                    // gives "EQRecallProtected". It only matches a real property when the enum
                    // name matches one declared above.
                    OnPropertyChanged(item + "RecallProtected");
                }
            }
            // The combined properties have no enum member, so they are raised by name.
            OnPropertyChanged("FaderPathMuteRecallProtected");
            OnPropertyChanged("EQFilterRecallProtected");
            OnPropertyChanged("DelayAllPassRecallProtected");
            OnPropertyChanged("CompGateRecallProtected");
        }

        protected override void HandleDisplay(ValueEventArgs valueEventArgs)
        {
            // Value events of any other type are ignored here.
            var rpfea = valueEventArgs as RecallProtectFilterValueEventArgs;
            if (rpfea != null)
            {
                ApplyRecallProtectFilter(rpfea);
            }
        }
        private void ApplyRecallProtectFilter(RecallProtectFilterValueEventArgs evArgs)
        {
            var props = new List<string>(Enum.GetValues(typeof(AutoSection)).Length);           

            // A null filter is ignored entirely: the stored filter and all notifications stay
            // unchanged.
            if (evArgs.RecallProtectFilter != null)
            {
                if(recallProtectFilter == null)
                {
                    // On the first filter every protectable section is notified, since all of them
                    // read false before.
                    props.AddRange(Enum.GetValues(typeof(AutoSection)).Cast<AutoSection>().Where(p=>p.AutomationRecallProtectable()).Select(p =>p +"RecallProtected"));
                }
                else
                {
                    foreach (AutoSection section in Enum.GetValues(typeof(AutoSection)))
                    {
                        if (section.AutomationRecallProtectable())
                        {
                            bool incommingvalue;
                            // A section missing from either dictionary reads as false. Old
                            // {EQ:true} with new {} therefore notifies EQRecallProtected, while
                            // missing versus false raises nothing.
                            evArgs.RecallProtectFilter.TryGetValue(section, out incommingvalue);
                            bool oldvalue;
                            recallProtectFilter.TryGetValue(section, out oldvalue);
                            if (oldvalue != incommingvalue)
                            {
                                props.Add(section + "RecallProtected");
                            }
                        }
                    }
                }
                // A combined flag is added when either member was added. For example, a change to
                // Gate alone adds CompGateRecallProtected.
                if (props.Contains("FaderRecallProtected") || props.Contains("PathMuteRecallProtected"))
                {
                    props.Add("FaderPathMuteRecallProtected");
                }
                if (props.Contains("EQRecallProtected") || props.Contains("FilterRecallProtected"))
                {
                    props.Add("EQFilterRecallProtected");
                }
                if (props.Contains("DelayRecallProtected") || props.Contains("AllPassFilterRecallProtected"))
                {
                    props.Add("DelayAllPassRecallProtected");
                }
                if (props.Contains("CompressorRecallProtected") || props.Contains("GateRecallProtected"))
                {
                    props.Add("CompGateRecallProtected");
                }

                // The filter is stored before notifying, so handlers that read the properties see
                // the new values.
                recallProtectFilter = evArgs.RecallProtectFilter;

                foreach (var prop in props)
                {
                    OnPropertyChanged(prop);
                }
            }
        }

        private bool RecallProtect(AutoSection section)
        {
            bool resolution;
            // The null check comes before TryGetValue. While the output is not valid, every flag
            // reads false whatever the filter holds.
            return recallProtectFilter != null &&
                OutputValid == OutputValidity.OutputValid &&
                recallProtectFilter.TryGetValue(section, out resolution) && resolution;
        }
    }
}
