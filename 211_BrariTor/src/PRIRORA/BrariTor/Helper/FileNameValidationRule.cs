/*
 * Checks a proposed file name typed into a WPF binding. On each call, Validate builds the set of
 * forbidden characters from the system list plus ExtraInvalidChars. It accepts the name only if
 * neither the name nor the target directory path contains a forbidden character, and the part
 * before the first dot is not a reserved device name. It then rejects names that clash with an
 * item in BrowserSourceList. The directory and the listing come from ValidPathStr, which must be
 * non-null before validation runs.
 */
#region

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Controls;
using PRIRORA.ViewModel.Helper;

#endregion

namespace PRIRORA.BrariTor.Helper {

    public class FileNameValidationRule : ValidationRule {

        private List<char> invalidFileNameChars;

        private List<string> invalidfileNames = new List<string> {
            "aux", "com1", "com2", "com3", "com4", "com5", "com6", "com7", "com8", "com9", "lpt1", "lpt2", "lpt3",
            "lpt4", "lpt5", "lpt6", "lpt7", "lpt8", "lpt9", "con", "nul", "prn"
        };

        public FileNameValidationRule() { }

        public List<string> InvalidfileNames {
            get { return invalidfileNames; }
            set { invalidfileNames = value; }
        }

        public PathStr ValidPathStr { get; set; }

        public string ExtraInvalidChars { get; set; }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo) {
            var extraInvalidChars = new List<char>();

            if (!string.IsNullOrWhiteSpace(ExtraInvalidChars)) {
                extraInvalidChars = ExtraInvalidChars.ToCharArray().ToList();
            }

            // Union drops duplicates, so a character that is already a system character, or
            // repeated in ExtraInvalidChars, appears once. The set is rebuilt on every call, so
            // edits to ExtraInvalidChars take effect on the next validation.
            invalidFileNameChars = Path.GetInvalidFileNameChars().ToList().Union(extraInvalidChars).ToList();

            var isValid = false;

            // A null value becomes an empty string, which then fails the whitespace check below
            // and is reported as invalid.
            var fileName = (value ?? string.Empty).ToString();

            // check for valid filename & not to be reserved file names (ie:CON,PRN...)
            if ((ValidPathStr.InputPathStr != null) && (!string.IsNullOrWhiteSpace(fileName))) {
                // The directory path is checked against path characters, not file name characters,
                // so separators such as backslash are allowed in it.
                if (invalidFileNameChars.All(
                    fileNameChar => !fileName.Contains(
                        fileNameChar.ToString(CultureInfo.InvariantCulture)))
                    && (Path.GetInvalidPathChars().All(
                        directoryPathChar => !ValidPathStr.InputPathStr.ItemFullPath.Contains(
                            directoryPathChar.ToString(CultureInfo.InvariantCulture)))))
                {
                    isValid = true;
                }
                // Reserved device names override the character check. The name before any
                // extension is compared, ignoring case, so "CON" and "con.txt" are both rejected.
                if (invalidfileNames.Contains(fileName.Split('.')[0].Trim(), StringComparer.OrdinalIgnoreCase)) {
                    isValid = false;
                }
            }

            // validate the file name already exits or not
            if (isValid) {
                if (ValidPathStr.BrowserSourceList != null) {
                    // Each item contributes its own extension. For example, directory C:\Docs,
                    // name " report " and an item extension ".txt" compare against
                    // C:\Docs\report.txt, ignoring case. A bare stem therefore clashes with a
                    // listed file of any extension.
                    if (
                        ValidPathStr.BrowserSourceList.Any(
                            item =>
                                item.ItemFullPath.Equals(
                                    ValidPathStr.InputPathStr.ItemFullPath + "\\" + fileName.Trim() + item.ItemExtension,
                                    StringComparison.OrdinalIgnoreCase))) {
                        return new ValidationResult(false, "File Already Exists");
                    }
                }
            }

            var message = isValid ? string.Empty : "The Path - File could not be created";

            return new ValidationResult(isValid, message);
        }
    }

}
