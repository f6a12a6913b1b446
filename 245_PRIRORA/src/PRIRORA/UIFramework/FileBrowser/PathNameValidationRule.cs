/*
 * WPF validation rules for a new file or folder name typed into the browser. Validate first checks
 * the parent directory's path, then the raw name, then asks a derived rule whether the trimmed
 * name is unique. The callers set ParentDirectory, ParentDirContents and, for renames,
 * CurrentCheckedNode before validation runs. Three subclasses differ only in how uniqueness is
 * judged: the folder rule checks directories only, the rename rule keeps the extension, and the
 * save rule adds a suffix and ignores case.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Controls;

namespace PRIRORA.UIFramework.FileBrowser
{
    public abstract class PathNameValidationRule : ValidationRule
    {
        private const string MANDATORY_INVALID_NAME_CHARS = "@";
        /// <summary>
        /// Rebuilt by the constructor and by each set of ExtraInvalidChars, so it always matches
        /// the current setting.
        /// </summary>
        private List<char> _totalInvalidFileNameChars;

        private string _extraInvalidChars;

        private FileSystemNodeViewModel _parentDirectoryNode;

        private IEnumerable<FileSystemNodeViewModel> _parentDirContents;

        /// <summary>
        /// Reserved device names. The match ignores case and any extension, so "CON" or "con.txt"
        /// fails this check.
        /// </summary>
        private List<string> _additionalInvalidNames = new List<string>{
                                    "aux",
                                    "com1",
                                    "com2",
                                    "com3",
                                    "com4",
                                    "com5",
                                    "com6",
                                    "com7",
                                    "com8",
                                    "com9",
                                    "lpt1",
                                    "lpt2",
                                    "lpt3",
                                    "lpt4",
                                    "lpt5",
                                    "lpt6",
                                    "lpt7",
                                    "lpt8",
                                    "lpt9",
                                    "con",
                                    "nul",
                                    "prn"
                                    };

        private FileSystemNodeViewModel _currentCheckedNode;

        /// <summary>
        /// Building the filter here means Validate works even when ExtraInvalidChars is never set.
        /// </summary>
        protected PathNameValidationRule()
        {
            BuildTotalInvalidsFilters();
        }

        #region properties

        public string ExtraInvalidChars
        {
            get => _extraInvalidChars;
            set
            {
                _extraInvalidChars = value;
                BuildTotalInvalidsFilters();
            }
        }

        public List<string> InvalidfileNames
        {
            get => _additionalInvalidNames;
            set => _additionalInvalidNames = value;
        }

        public FileSystemNodeViewModel ParentDirectory
        {
            get => _parentDirectoryNode;
            set => _parentDirectoryNode = value;
        }

        public IEnumerable<FileSystemNodeViewModel> ParentDirContents
        {
            get => _parentDirContents;
            set => _parentDirContents = value;
        }
        public FileSystemNodeViewModel CurrentCheckedNode
        {
            get => _currentCheckedNode;
            set => _currentCheckedNode = value;
        }

        #endregion
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            // Null becomes an empty string, which then fails the name check with the generic
            // message.
            var valueStr = (value ?? string.Empty).ToString();

            if (HasValidParentPathName() && HasValidFileOrDirName(valueStr))
            {
                // The checks above use the untrimmed text; only uniqueness sees the trimmed name,
                // so " Mix " is tested as "Mix".
                var newName = valueStr.Trim();

                if (!IsUniqueFileOrDirectoryName(newName))
                    return new ValidationResult(false, "File Already Exists");

                return new ValidationResult(true, string.Empty);
            }

            return new ValidationResult(false, "Invalid or illegal name");
        }

        protected virtual bool HasValidFileOrDirName(string nameString)
        {
            if (!string.IsNullOrWhiteSpace(nameString))
            {
                // True when none of the filter characters appears in the name, despite the
                // variable's name.
                bool hasInvalidChars = _totalInvalidFileNameChars.All(invalidChar => !nameString.Contains(invalidChar.ToString(CultureInfo.InvariantCulture)));
                // Only the text before the first dot is compared, ignoring case, so "con.txt" and
                // "COM1.x.y" are both rejected.
                bool hasInvalidName = !_additionalInvalidNames.Contains(nameString.Split('.')[0].Trim(), StringComparer.OrdinalIgnoreCase);
                // True when the name does not start with a dot, so ".cfg" is rejected.
                bool startsWithDot = !nameString.StartsWith(".");

                return hasInvalidChars && hasInvalidName && startsWithDot;
            }
            return false;
        }

        protected virtual bool HasValidParentPathName()
        {
            // Fails when no parent is set, or when the parent path contains any character returned
            // by Path.GetInvalidPathChars.
            return _parentDirectoryNode != null && Path.GetInvalidPathChars().All(nameToken => ParentDirectory.Path.Contains(nameToken) == false);
        }

        private void BuildTotalInvalidsFilters()
        {
            var additionalInvalidsChars = MANDATORY_INVALID_NAME_CHARS.ToList();
            if (!string.IsNullOrWhiteSpace(ExtraInvalidChars))
                additionalInvalidsChars = ExtraInvalidChars.ToCharArray().ToList();

            // Union removes duplicates, so characters in both sets appear once.
            _totalInvalidFileNameChars = Path.GetInvalidFileNameChars().ToList().Union(additionalInvalidsChars).ToList();
        }

        /// <summary>
        /// Receives the trimmed name; returning false produces the "File Already Exists" result.
        /// </summary>
        protected abstract bool IsUniqueFileOrDirectoryName(string newName);
    }


    public class NewFolderValidationRule : PathNameValidationRule
    {
        public NewFolderValidationRule() { }

        protected override bool IsUniqueFileOrDirectoryName(string newFolderName)
        {
            // Only directory entries are compared, using a case-sensitive ordinal match, so a file
            // with the same name does not block a new folder.
            if (ParentDirContents != null)
                return ParentDirContents.Where(nameToken => nameToken.IsDir).All(nameToken => !string.Equals(nameToken.Path, System.IO.Path.Combine(ParentDirectory.Path, newFolderName)));

            // Without the parent's contents the name is treated as a clash, so validation fails.
            return false;
        }
    }


    public class RenameValidationRule : PathNameValidationRule
    {
        public RenameValidationRule() { }

        protected override bool IsUniqueFileOrDirectoryName(string newName)
        {
            if (ParentDirContents != null && CurrentCheckedNode != null)
            {
                foreach (var node in ParentDirContents)
                {
                    // The old extension is appended with no separator, and the comparison is
                    // case-sensitive; if the renamed node is in ParentDirContents, keeping its
                    // current name counts as a clash.
                    if (node.Path.Equals(System.IO.Path.Combine(ParentDirectory.Path, newName + CurrentCheckedNode.FileExtension)))
                        return false;
                }
                return true;
            }

            return false;
        }
    }

    public class SaveFileValidationRule : PathNameValidationRule
    {
        private string _saveFileSuffix;

        public SaveFileValidationRule()
        {
            // Makes WPF run the rule when the binding first sets the target, so a suggested
            // default name is checked straight away.
            ValidatesOnTargetUpdated = true;
        }

        public string SaveFileSuffix
        {
            get => _saveFileSuffix;
            set => _saveFileSuffix = value;
        }

        protected override bool IsUniqueFileOrDirectoryName(string newName)
        {
            // Every entry, file or folder, is compared with the suffix added, ignoring case, so
            // "mix" with suffix ".x" clashes with "MIX.X".
            return ParentDirContents != null && ParentDirContents.All(file => !string.Equals(file.Path, System.IO.Path.Combine(ParentDirectory.Path, newName + SaveFileSuffix), StringComparison.OrdinalIgnoreCase));
        }
    }
}
