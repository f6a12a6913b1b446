using System.Collections.Generic;
using System.Collections.ObjectModel;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.LicenceManagerArgs;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.ViewModel.Licence
{
    /// <summary>
    /// Shows the licence list and the console id that the licence display function sends
    /// (LicenceDetailsListValueEventArgs). It only shows what the function reports.
    /// </summary>
    public class LicenceDetailsListDisplayViewModel : AssignerControlViewModel
    {
        private string consoleId = string.Empty;
        private ReadOnlyCollection<LicenceDetailDisplayValues> licenceDetails = new ReadOnlyCollection<LicenceDetailDisplayValues>(new List<LicenceDetailDisplayValues>());

        /// <summary>
        /// The console id the licences are held against, as last displayed.
        /// </summary>
        public string ConsoleId
        {
            get { return consoleId; }
            private set
            {
                if (value == consoleId)
                    return;
                consoleId = value;
                OnPropertyChanged(nameof(ConsoleId));
            }
        }

        /// <summary>
        /// The licences as last displayed.
        /// </summary>
        public ReadOnlyCollection<LicenceDetailDisplayValues> LicenceDetails
        {
            get { return licenceDetails; }
            private set
            {
                licenceDetails = value;
                OnPropertyChanged(nameof(LicenceDetails));
            }
        }

        protected override void HandleDisplay(ValueEventArgs valueEventArgs)
        {
            if (valueEventArgs is LicenceDetailsListValueEventArgs licenceArgs)
            {
                LicenceDetails = new ReadOnlyCollection<LicenceDetailDisplayValues>(new List<LicenceDetailDisplayValues>(licenceArgs.LicenceDetailList ?? new List<LicenceDetailDisplayValues>()));
                ConsoleId = licenceArgs.ConsoleId ?? string.Empty;
            }
        }
    }
}
