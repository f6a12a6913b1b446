/*
 * Wraps one DirItem as a bindable node for the file browser's tree and list views. The constructor
 * copies the item's name, paths, extension, highlight flag and modification time into properties
 * with private setters. Only IsHighlighted and HighlightInhibited raise change notifications.
 * Attributes is read live from the wrapped DirItem, and IsReadOnly is computed from it. Equality
 * compares path, attributes, modification text, metadata and both highlight flags, while hashing
 * uses the path alone.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows.Input;
using AttachedCommandBehavior;
using PRIRORA.NetworkTypes;

namespace PRIRORA.UIFramework.FileBrowser
{
    /// <summary>
    /// Model used by the Wrapper control to simplify the File Browser implementation.
    /// Provides mechanisms/data necessary to give the user a tree view of the folder structure and
    /// a list view of the nodes in the selected folder for the purposes of exploring the file system.
    /// </summary>
    public class FileSystemNodeViewModel : ViewModel, IEquatable<FileSystemNodeViewModel>
    {
        #region Fields

        /// <summary>
        /// One command instance shared by every node; its delegate does nothing, so nodes without
        /// their own command ignore double clicks.
        /// </summary>
        protected static readonly ICommand s_defaultCommand = new SimpleCommand
        {
            ExecuteDelegate = parameter => DefaultDoubleClick(parameter)
        };

        private readonly bool _isDir;
        /// <summary>
        /// Kept so Attributes can be read live; the parameterless constructor leaves it null.
        /// </summary>
        private readonly DirItem _dirItem;

        private bool _isHighlighted;

        /// <summary>
        /// Only stored and reported through change notification here; it takes part in equality.
        /// </summary>
        private bool _highlightInhibited;

        /// <summary>
        /// Stays null until a caller assigns a command; the property getter then falls back to
        /// s_defaultCommand.
        /// </summary>
        private ICommand _doubleClickCommand;

        private string _name;

        private string _displayName;

        private string _displayPath;

        private string _path;

        private string _parentPath;

        private string _rootPath;

        private string _browseLimitPath;

        private string _fileExtension;

        private string _modificationTimeStr;

        private string _sortableModificationTimeStr;

        private FsNodeMetadataViewModel _metadata;

        #endregion Fields

        #region Ctor

        /// <summary>
        /// Builds the metadata view model straight from the item's metadata, with no extra summary
        /// or information text.
        /// </summary>
        public FileSystemNodeViewModel(DirItem dirItem) : this(dirItem, new FsNodeMetadataViewModel(dirItem.ItemMetaData))
        {

        }

        /// <summary>
        /// Each value is copied once; later changes to dirItem are not reflected, except through
        /// Attributes.
        /// </summary>
        public FileSystemNodeViewModel(DirItem dirItem, FsNodeMetadataViewModel mdVm)
        {
            _dirItem = dirItem;
            _isDir = dirItem.IsDirectoryType;
            Metadata = mdVm;
            Path = _dirItem.ItemFullPath;

            Name = _dirItem.ItemName;
            DisplayName = _dirItem.UIName;
            DisplayPath = _dirItem.UIPath;
            FileExtension = _dirItem.FileExtension;
            // Goes through the property setter, so a change notification fires only when the
            // server flag is true, since the field starts false.
            IsHighlighted = _dirItem.IsServerHighlighted;
            // The round-trip "o" format gives fixed-width ISO 8601 text, so ordinal string
            // comparison orders by time for values of the same kind.
            SortableModificationTimeStr = _dirItem.ModificationTime.ToString("o");
            // Uses the current culture's default format, for display only.
            ModificationTimeStr = _dirItem.ModificationTime.ToString();
            ParentPath = _dirItem.ItemParent;
            BrowseLimitPath = _dirItem.BrowseLimit;
            RootPath = _dirItem.ItemRoot;
        }

        /// <summary>
        ///Used only for derived default init
        /// </summary>
        public FileSystemNodeViewModel()
        {/*Not required*/}

        #endregion Ctor

        #region Properties

        public bool IsHighlighted
        {
            get { return _isHighlighted; }
            set
            {
                // The equality guard keeps repeated assignments of the same value from raising
                // notifications.
                if (_isHighlighted != value)
                {
                    _isHighlighted = value;
                    OnPropertyChanged(nameof(IsHighlighted));
                }
            }
        }

        public bool HighlightInhibited
        {
            get { return _highlightInhibited; }
            set
            {
                if (_highlightInhibited != value)
                {
                    _highlightInhibited = value;
                    OnPropertyChanged(nameof(HighlightInhibited));
                }
            }
        }

        public ICommand DoubleClickCommand
        {
            // Assigning null restores the shared no-op default.
            get { return _doubleClickCommand ?? s_defaultCommand; }
            set { _doubleClickCommand = value; }
        }

        public bool IsDir { get { return _isDir; } }

        public bool IsFile { get { return !_isDir; } }

        /// <summary>
        /// Directories always report false here, even when the ReadOnly attribute is set.
        /// </summary>
        public bool IsReadOnly { get { return IsFile && (Attributes).HasFlag(FileAttributes.ReadOnly); } }

        public FileAttributes Attributes { get { return _dirItem.Attributes; } }

        public string Name { get { return _name; } private set { _name = value; } }

        public string DisplayName { get { return _displayName; } private set { _displayName = value; } }

        public string DisplayPath { get { return _displayPath; } private set { _displayPath = value; } }

        public string Path { get { return _path; } private set { _path = value; } }

        public string ParentPath { get { return _parentPath; } private set { _parentPath = value; } }

        public string RootPath { get { return _rootPath; } private set { _rootPath = value; } }

        public string BrowseLimitPath { get { return _browseLimitPath; } private set { _browseLimitPath = value; } }

        public string FileExtension { get { return _fileExtension; } private set { _fileExtension = value; } }

        public string ModificationTimeStr { get { return _modificationTimeStr; } private set { _modificationTimeStr = value; } }

        public string SortableModificationTimeStr { get { return _sortableModificationTimeStr; } private set { _sortableModificationTimeStr = value; } }

        public FsNodeMetadataViewModel Metadata { get { return _metadata; } private set { _metadata = value; } }

        #endregion Properties

        #region methods

        private static void DefaultDoubleClick(object parameter)
        {
        }

        public override bool Equals(object obj)
        {
            // The `as` cast yields null for other types, which the typed overload turns into
            // false.
            return Equals(obj as FileSystemNodeViewModel);
        }

        public bool Equals(FileSystemNodeViewModel other)
        {
            if (other is null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            // Every field compared here is also compared on the other node; Metadata uses
            // FsNodeMetadataViewModel's typed Equals.
            return ((Path == other.Path) && (Attributes == other.Attributes)) &&
                (ModificationTimeStr.Equals(other.ModificationTimeStr)) && Metadata.Equals(other.Metadata) && HighlightInhibited.Equals(other.HighlightInhibited) && IsHighlighted.Equals(other.IsHighlighted);
        }

        /// <summary>
        /// Hashing on Path alone agrees with Equals, because equal nodes must have equal paths.
        /// </summary>
        public override int GetHashCode()
        {
            return Path.GetHashCode();
        }

        public override string ToString()
        {
            return string.Format("Path={0}, DisplayName={1} RO={2}", Path, DisplayName, Attributes.HasFlag(FileAttributes.ReadOnly));
        }

        #endregion methods
    }
}
