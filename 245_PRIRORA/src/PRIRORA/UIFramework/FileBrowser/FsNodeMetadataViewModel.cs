/*
 * Exposes a FileMetadata object to bindings, together with two extra strings that callers set
 * separately: a summary and full information. Update swaps the underlying metadata and raises
 * notifications for the properties that read through it. The properties that read through it take
 * the current object on every get, so bindings show the new values once they are notified. Summary
 * and FullInformation change only through their setter methods. Equality compares the underlying
 * metadata and the full information text, and requires the same runtime type.
 */
using System;
using PRIRORA.NetworkTypes;

namespace PRIRORA.UIFramework.FileBrowser
{
    public class FsNodeMetadataViewModel : ViewModel
    {
        private FileMetadata _originalMetadata;

        private string _fileFullInformation;

        private string _fileSummary;

        public FsNodeMetadataViewModel(FileMetadata metadata)
        {
            // Update is used here as well, so construction and later refreshes share one path.
            Update(metadata);
        }

        public FsNodeMetadataViewModel()
        {
            // An empty FileMetadata stands in, so the read-through properties do not dereference
            // null before Update.
            Update(new FileMetadata());
        }

        public FileMetadata OriginalMetadata
        {
            get { return _originalMetadata; }
        }

        public string FileDisplayName
        {
            get { return _originalMetadata.DisplayName; }
        }

        public string SystemInfo
        {
            get { return _originalMetadata.SystemInfo; }
        }

        public string LastSavedTimeStr
        {
            get { return _originalMetadata.ModTime; }
        }

        public string Notes
        {
            get { return _originalMetadata.Notes; }
            set
            {
                // Writes through to the shared metadata object, so anything else holding that
                // object sees the new notes.
                _originalMetadata.Notes = value;

                // This is required since we are using the OriginalMetadata as a member instead of it being the DataContext
                OnPropertyChanged(nameof(Notes));
            }
        }

        public string Summary { get { return _fileSummary; } }

        public string FullInformation { get { return _fileFullInformation; } }

        public bool IsSystemTemplate { get { return _originalMetadata.IsSystemTemplateItem; } }

        /// <summary>
        /// True for metadata of type PathPresetFileMetadata or any type derived from it; Update
        /// does not notify this property.
        /// </summary>
        public bool IsPathPresetMetaData { get { return OriginalMetadata is PathPresetFileMetadata; } }

        /// <summary>
        /// Summary, FullInformation and IsPathPresetMetaData are not notified here; the first two
        /// keep their earlier values.
        /// </summary>
        public void Update(FileMetadata metadata)
        {
            _originalMetadata = metadata;
            OnPropertyChanged(nameof(SystemInfo));
            OnPropertyChanged(nameof(Notes));
            OnPropertyChanged(nameof(LastSavedTimeStr));
            OnPropertyChanged(nameof(FileDisplayName));
            OnPropertyChanged(nameof(IsSystemTemplate));
        }

        public void SetFileSummary(string info)
        {
            _fileSummary = info;
            OnPropertyChanged(nameof(Summary));
        }

        public void SetFileInformation(string info)
        {
            _fileFullInformation = info;
            OnPropertyChanged(nameof(FullInformation));
        }

        public override bool Equals(object obj)
        {
            if (obj is null)
                return false;

            if (ReferenceEquals(this, obj))
                return true;

            // Exact runtime type check, so a base instance never equals a derived one such as
            // OfflineConfigFsNodeMetadataViewModel.
            if (obj.GetType() != GetType())
                return false;

            return Equals((FsNodeMetadataViewModel)obj);
        }

        public bool Equals(FsNodeMetadataViewModel other)
        {
            // Summary is not compared, so two instances that differ only in summary are equal.
            return _originalMetadata.Equals(other._originalMetadata) && string.Equals(_fileFullInformation, other._fileFullInformation);
        }

        public override int GetHashCode()
        {
            return FileDisplayName.GetHashCode();
        }

        public override string ToString()
        {
            return $"name={FileDisplayName} info={SystemInfo} time={LastSavedTimeStr}";
        }
    }
}
