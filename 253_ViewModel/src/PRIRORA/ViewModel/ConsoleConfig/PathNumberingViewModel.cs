using System;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.ViewModel.ConsoleConfig
{
    /// <summary>
    /// The console's path numbering scheme (its "PathNumberingSchemeControl" in the console
    /// configuration's scope): the scheme the console holds, and the scheme the screen sets until
    /// it is applied. Written from its callers (ConsoleConfigurationViewModel).
    /// </summary>
    public class PathNumberingViewModel : IntAssignerControlViewModel
    {
        private int localNumberingScheme;

        public PathNumberingViewModel()
        {
            IntValueChanged += (sender, e) => OnHasPendingChangesChanged();
        }

        public event EventHandler HasPendingChangesChanged;

        public int LocalNumberingScheme
        {
            get { return localNumberingScheme; }
            set
            {
                if (localNumberingScheme == value)
                {
                    return;
                }
                bool hadPendingChanges = HasPendingChanges;
                localNumberingScheme = value;
                OnPropertyChanged("LocalNumberingScheme");
                if (hadPendingChanges != HasPendingChanges)
                {
                    OnHasPendingChangesChanged();
                }
            }
        }

        public bool HasPendingChanges
        {
            get { return localNumberingScheme != IntValue; }
        }

        /// <summary>Drops the screen's scheme for the one the console holds.</summary>
        public void ResetFromAssignerValue()
        {
            LocalNumberingScheme = IntValue;
        }

        /// <summary>Sends the screen's scheme when it differs; true when it was sent.</summary>
        public bool ApplyLocalNumberingSchemeValue()
        {
            if (!HasPendingChanges)
            {
                return false;
            }
            RequestSetValue(localNumberingScheme);
            return true;
        }

        private void OnHasPendingChangesChanged()
        {
            OnPropertyChanged("HasPendingChanges");
            var handler = HasPendingChangesChanged;
            if (handler != null) handler(this, EventArgs.Empty);
        }
    }
}
