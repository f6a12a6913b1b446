/*
 * Builds the view model for an auto-mix effects rack: a channel count taken from the rack type,
 * three adjustable real-valued controls, their three text displays, six LED group switches and
 * four bands. The constructor creates all of them and registers each as a child. Nothing is bound
 * to the assigner until a caller passes a scope to LoadInScope. That method then binds the twelve
 * named controls and loads the bands into the same scope. Unlike the two bus view models, this
 * class does not open a scope of its own.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.GUIFramework.Assigner.Converters;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.SmallScreen.Data
{
    public class SSAutoMixVm : ContainerViewModel, ILoadsInAssignerScope
    {
        /// <summary>
        /// Set only in the constructor, from the rack type; the private NumChans setter also raises
        /// a change notification for it.
        /// </summary>
        private int m_numChans;
        private SelectableRealAssignerControlData m_gain;
        private SelectableRealAssignerControlData m_atk;
        private SelectableRealAssignerControlData m_rls;
        private LedSwitchAssignerControlViewModel m_group1;
        private LedSwitchAssignerControlViewModel m_group2;
        private LedSwitchAssignerControlViewModel m_group3;
        private LedSwitchAssignerControlViewModel m_group4;
        private LedSwitchAssignerControlViewModel m_group5;
        private LedSwitchAssignerControlViewModel m_group6;
        private LabelDisplayViewModel m_gainDisplay;
        private LabelDisplayViewModel m_atkDisplay;
        private LabelDisplayViewModel m_rlsDisplay;
        /// <summary>
        /// Always four bands, numbered 1 to 4 when the constructor creates them, whatever NumChans
        /// is.
        /// </summary>
        private SSAutoMixBand[] m_bands;

        /// <summary>
        /// The rack type only decides NumChans; every type builds the same set of controls and
        /// bands.
        /// </summary>
        public SSAutoMixVm(EffectsRackType type)
        {
            // Maps each AutoGain rack size to its channel count, for example AutoGain12 gives 12.
            switch(type)
            {
                case EffectsRackType.AutoGain4:
                    NumChans = 4;
                    break;
                case EffectsRackType.AutoGain8:
                    NumChans = 8;
                    break;
                case EffectsRackType.AutoGain12:
                    NumChans = 12;
                    break;
                case EffectsRackType.AutoGain16:
                    NumChans = 16;
                    break;
                case EffectsRackType.AutoGain24:
                    NumChans = 24;
                    break;
                // Any type that is not one of the five AutoGain sizes falls back to four channels
                // rather than throwing, so the view always gets a usable count.
                default:
                    NumChans = 4;
                    break;
            }

            // Each control is assigned to its property and registered as a child in one
            // expression, so the property and the child list refer to the same instance.
            AddChildren(Atk = new SelectableRealAssignerControlData());
            AddChildren(Rls = new SelectableRealAssignerControlData());
            AddChildren(Gain = new SelectableRealAssignerControlData());

            AddChildren(AtkDisplay = new LabelDisplayViewModel());
            AddChildren(RlsDisplay = new LabelDisplayViewModel());
            AddChildren(GainDisplay = new LabelDisplayViewModel());

            // Group1 to Group6 are plain LED switches; they are bound by name in LoadInScope and
            // hold no logic here.
            AddChildren(Group1 = new LedSwitchAssignerControlViewModel());
            AddChildren(Group2 = new LedSwitchAssignerControlViewModel());
            AddChildren(Group3 = new LedSwitchAssignerControlViewModel());
            AddChildren(Group4 = new LedSwitchAssignerControlViewModel());
            AddChildren(Group5 = new LedSwitchAssignerControlViewModel());
            AddChildren(Group6 = new LedSwitchAssignerControlViewModel());

            // Enumerable.Range(1, 4) yields 1, 2, 3 and 4, and each value is passed to one
            // SSAutoMixBand constructor; ToArray fixes the set, so Bands never grows or shrinks
            // afterwards.
            AddChildren(Bands = Enumerable.Range(1, 4).Select(nameToken => new SSAutoMixBand(nameToken)).ToArray());
        }

        #region "Properties"

        /// <summary>
        /// Unlike the other properties, this one raises PropertyChanged on every set, including the
        /// single set made during construction before any listener can be attached.
        /// </summary>
        public int NumChans 
        { 
            get
            {
                return m_numChans;
            }
            private set
            {
                m_numChans = value;
                OnPropertyChanged("NumChans");
            }
        }

        /// <summary>
        /// This property and the ones after it notify nothing when set, because they are assigned
        /// only once, in the constructor.
        /// </summary>
        public SelectableRealAssignerControlData Gain
        {
            get
            {
                return m_gain;
            }
            private set
            {
                m_gain = value;
            }
        }

        public SelectableRealAssignerControlData Atk
        {
            get
            {
                return m_atk;
            }
            private set
            {
                m_atk = value;
            }
        }

        public SelectableRealAssignerControlData Rls
        {
            get
            {
                return m_rls;
            }
            private set
            {
                m_rls = value;
            }
        }

        public LedSwitchAssignerControlViewModel Group1 
        {
            get
            {
                return m_group1;
            }
            private set
            {
                m_group1 = value;
            }
        }

        public LedSwitchAssignerControlViewModel Group2
        {
            get
            {
                return m_group2;
            }
            private set
            {
                m_group2 = value;
            }
        }

        public LedSwitchAssignerControlViewModel Group3
        {
            get
            {
                return m_group3;
            }
            private set
            {
                m_group3 = value;
            }
        }

        public LedSwitchAssignerControlViewModel Group4
        {
            get
            {
                return m_group4;
            }
            private set
            {
                m_group4 = value;
            }
        }

        public LedSwitchAssignerControlViewModel Group5
        {
            get
            {
                return m_group5;
            }
            private set
            {
                m_group5 = value;
            }
        }

        public LedSwitchAssignerControlViewModel Group6
        {
            get
            {
                return m_group6;
            }
            private set
            {
                m_group6 = value;
            }
        }

        public LabelDisplayViewModel GainDisplay
        {
            get
            {
                return m_gainDisplay;
            }
            private set
            {
                m_gainDisplay = value;
            }
        }

        public LabelDisplayViewModel AtkDisplay
        {
            get
            {
                return m_atkDisplay;
            }
            private set
            {
                m_atkDisplay = value;
            }
        }

        public LabelDisplayViewModel RlsDisplay
        {
            get
            {
                return m_rlsDisplay;
            }
            private set
            {
                m_rlsDisplay = value;
            }
        }

        public SSAutoMixBand[] Bands
        {
            get
            {
                return m_bands;
            }
            private set
            {
                m_bands = value;
            }
        }

        #endregion

        /// <summary>
        /// Expects the caller to pass a scope that has already been configured; this method neither
        /// creates nor disposes it, and it is virtual so a derived rack can bind further controls.
        /// </summary>
        public virtual void LoadInScope(AssignerScope assignerScope)
        {
            // Each control is keyed by its own instance, so the twelve keys cannot collide; the
            // string is the name under which the scope builds that control.
            assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
            {
                {Atk, "Atk"},
                {Rls, "Rls"},
                {Gain, "Gain"},
                {GainDisplay, "GainDisplay"},
                {AtkDisplay, "AtkDisplay"},
                {RlsDisplay, "RlsDisplay"},
                {Group1, "Group1"},
                {Group2, "Group2"},
                {Group3, "Group3"},
                {Group4, "Group4"},
                {Group5, "Group5"},
                {Group6, "Group6"},
            });

            // The bands are loaded after the named controls and into the same scope, so they
            // resolve relative to whatever path the caller's scope already holds.
            assignerScope.Load(Bands.AsEnumerable());
        }
    }
}
