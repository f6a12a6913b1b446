/*
 * Builds a display table of licence details, one text row per licence. The constructor defines
 * seven string columns. DeployCommand formats one LicenceDetailDisplayValues into dashes, dates,
 * tick or cross marks and a one-letter warning code, then appends the row.
 */
using System;
using PRIRORA.NetworkTypes.Constants;
using PRIRORA.NetworkTypes.LicenceManagerArgs;
using PRIRORA.UtilsLib;

namespace PRIRORA.ViewModel.Licence
{
    public class LicenceDetailsTable : ObservableDataTable
    {
        private const string keyColumnName = "IdKey";

        private const string featureColumnName = "IdFeature";

        private const string startDateColumnName = "IdStart";

        private const string expiryDateColumnName = "IdExpiry";

        private const string validColumnName = "IdValid";

        private const string enabledColumnName = "IdActive";

        private const string warningColumnName = "IdExpired";

        public LicenceDetailsTable()
        {
            Columns.Add(keyColumnName, typeof(string));
            Columns.Add(featureColumnName, typeof(string));
            Columns.Add(startDateColumnName, typeof(string));
            Columns.Add(expiryDateColumnName, typeof(string));
            Columns.Add(validColumnName, typeof(string));
            Columns.Add(enabledColumnName, typeof(string));
            Columns.Add(warningColumnName, typeof(string));
        }

        internal void DeployCommand(LicenceDetailDisplayValues licenceData)
        {
            var row = NewRow();

            row[keyColumnName] = licenceData.Key;
            row[featureColumnName] = licenceData.Feature;
            // Shows "-" for a perpetual licence or when the start equals the baseline date;
            // otherwise the start date is formatted.
            row[startDateColumnName] = licenceData.IsPerpetualLicence || licenceData.StartDate.Equals(LicenceConstants.LicenceBaseLineDate) ? "-" : licenceData.StartDate.ToString("dd MMM yyy HH:mm");
            row[expiryDateColumnName] = licenceData.IsPerpetualLicence ? "-" : licenceData.ExpiryDate.ToString("dd MMM yyy HH:mm");
            row[validColumnName] = licenceData.Valid ? "✓" : "X";
            // DateTime.Today is midnight, so a licence starting later today is not yet counted as
            // enabled.
            var isEnabled = licenceData.IsPerpetualLicence || (licenceData.StartDate <= DateTime.Today && !licenceData.Expired);
            row[enabledColumnName] = isEnabled ? "✓" : "X";
            // Perpetual licences still go through this calculation, so their warning code depends
            // on ExpiryDate as well.
            var daysFromToday = licenceData.ExpiryDate - DateTime.Today;
            // R when expired, otherwise Y when expiry is five or fewer whole days from midnight
            // today, else N. TimeSpan.Days truncates, so 5 days 23 hours gives 5 and Y, while
            // exactly 6 days gives N.
            row[warningColumnName] = licenceData.Expired ? "R" : daysFromToday.Days <= 5 ? "Y" : "N";

            // A row from NewRow is not part of the table until it is added here.
            Rows.Add(row);
        }
    }
}
