/*
 * Metadata view model for offline configuration files; its summary is set once, at construction,
 * from the client type's description, and it reads client type and name through a typed view of
 * the metadata.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.FileAssignerArgs.Display.Metadata;
using PRIRORA.UtilsLib;

namespace PRIRORA.UIFramework.FileBrowser
{
    public class OfflineConfigFsNodeMetadataViewModel : FsNodeMetadataViewModel
    {
        public OfflineConfigFsNodeMetadataViewModel(OfflineConfigFileMetadata metadata) : base(metadata)
        {
            SetFileSummary(metadata.ClientType.ToDescription());
        }

        /// <summary>
        /// Uses an `as` cast, giving null if the metadata is later replaced by another type.
        /// </summary>
        public OfflineConfigFileMetadata OlcMetadata { get { return OriginalMetadata as OfflineConfigFileMetadata; } }

        public ClientDataType ClientType { get { return OlcMetadata.ClientType; } }

        public string ClientName { get { return OlcMetadata.ClientName; } }
    }
}
