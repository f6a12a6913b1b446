/*
 * Holds two flags for a cue list section, selected and bypassed. Each setter changes nothing when
 * it is given the current value. On a real change it stores the value first and then raises
 * PropertyChanged before its own dedicated event, so handlers of either notification already read
 * the new value.
 */
using System;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using EventHandler = System.EventHandler;

namespace PRIRORA.FrontPanel.Data.Automation
{
    using ViewModel = PRIRORA.UIFramework.ViewModel;

    public class CueListSectionViewModel : ViewModel, ICueListSection
    {
        public event EventHandler IsSelectedChanged;
        protected virtual void OnIsSelectedChanged() => IsSelectedChanged?.Invoke(this, System.EventArgs.Empty);

        public event EventHandler IsBypassedChanged;
        protected virtual void OnIsBypassedChanged() => IsBypassedChanged?.Invoke(this, System.EventArgs.Empty);

        private bool m_isSelected;
        private bool m_isBypassed;
        public bool IsSelected
        {
            get
            {
                return m_isSelected;
            }
            set
            {
                // Because of this guard, assigning true twice raises each notification only once.
                if (m_isSelected != value)
                {
                    m_isSelected = value;
                    OnPropertyChanged(nameof(IsSelected));
                    OnIsSelectedChanged();
                }
            }
        }

        public bool IsBypassed
        {
            get
            {
                return m_isBypassed;
            }
            set
            {
                // The same order applies here: the field is updated, then PropertyChanged is
                // raised, then IsBypassedChanged.
                if (m_isBypassed != value)
                {
                    m_isBypassed = value;
                    OnPropertyChanged(nameof(IsBypassed));
                    OnIsBypassedChanged();
                }
            }
        }
    }
}
