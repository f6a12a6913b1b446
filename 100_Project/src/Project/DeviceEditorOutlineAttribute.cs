/*
 * Copies one proxy client's data onto another client. The constructor builds a load from the
 * source proxy, a file writer and a metadata step for the project temp dir, and a background copy
 * from that dir. DoTheWork loads the data, retags every binary item with the target's tag name,
 * and queues the loaded output and then the metadata output for writing. It then calls ClosePage,
 * writes the files and copies them to the background directory.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.TempestUtils;
using PRIRORA.Severity;
using PRIRORA.ProjectLib;
using PRIRORA.NetworkTypes;

namespace Project
{
    internal class DeviceEditorOutlineAttribute : ProcessContextOutlineAttribute
    {
        private readonly WorkElement fileWriteWork;
        private readonly WorkElement metadataWork;
        private readonly AssistantSiteOutlineAttribute backgroundCopyWork;
        private readonly ProxyClientDetails targetClient;

        public DeviceEditorOutlineAttribute( int id, string description, ProxyClient sourceProxy, ProxyClient targetProxy )
            : base( id, description, new List<ProxyClient> { targetProxy }, BitmapConverterOutlineAttribute.lockCache )
        {
            targetClient = targetProxy.Details;
            // Pull proxy data
            DataLoadWork = new GroupCollectionOutlineAttribute( this, $"Copy proxy client {sourceProxy.Details}", sourceProxy, SaveRequestDataMode.SynchronizeSystemStates );
            fileWriteWork = new XmlFileContextOutlineAttribute( this, SystemFilePaths.ProjectTempDir );
            metadataWork = new MenuItemSerializerOutlineAttribute( this, "Create file metadata after sync", SystemFilePaths.ProjectTempDir, new List<ProxyClientDetails>{ targetClient });
            backgroundCopyWork = new AssistantSiteOutlineAttribute( this, "Copy to background dir after sync", SystemFilePaths.ProjectTempDir );
        }

        protected override void DoTheWork()
        {
            DataLoadWork.Run();

            // replace the client tagname with the name of the selected client on Load
            foreach (BinaryProjectItemData binaryClientItem in DataLoadWork.OutputData.OfType<BinaryProjectItemData>())
            {
                // Without retagging, the written items would still carry the source client's tag
                // name.
                binaryClientItem.ClientTagName = targetClient.TagName;
            }
            // metadataWork is run, then its output is added.
            fileWriteWork.InputData.AddRange( DataLoadWork.OutputData );
            metadataWork.Run();
            fileWriteWork.InputData.AddRange( metadataWork.OutputData );
            ClosePage();
            fileWriteWork.Run();

            // The copy runs last, after the write step has put its files into the same temp dir it
            // copies from.
            backgroundCopyWork.Run();
        }
    }
}
