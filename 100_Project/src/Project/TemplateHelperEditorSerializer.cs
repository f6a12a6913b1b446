using System.Linq;

using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;

namespace Project
{
    internal class TemplateHelperEditorSerializer : ToolboxFactoryEditorSerializer
    {
        /// <summary>
        /// The work element to call to save.
        /// </summary>
        private readonly ClientWorkElement sessionPosition;

        /// <summary>
        /// The serializer that selects the items to save.
        /// </summary>
        private readonly XmlFileLoaderEditorSerializer generatorInstance;

        /// <summary>
        /// Initializes a new instance of the <see cref="TemplateHelperEditorSerializer"/> class.
        /// </summary>
        /// <param name="parentUri">
        /// The work element parent.
        /// </param>
        /// <param name="cancelAvailable">
        /// An info string, normally used to add to existing lists.
        /// </param>
        /// <param name="containerDisposed">
        /// The proxy client to connect to.
        /// </param>
        /// <param name="sessionPosition">
        /// The specialized serializer which knows how to replace the current set in the persistence manager.
        /// </param>
        public TemplateHelperEditorSerializer(WorkElement parentUri, string cancelAvailable, ProxyClient containerDisposed, XmlFileLoaderEditorSerializer sessionPosition)
            : base(parentUri, cancelAvailable, containerDisposed)
        {
            // The request is bound to this proxy's tag when it is built, so items queued later are
            // saved to the same client.
            this.sessionPosition = new ClientWorkElement(this, containerDisposed, new CheckDataVersionWorkRequest(containerDisposed.Details.TagName));
            this.generatorInstance = sessionPosition;
        }

        /// <summary>
        /// Do the work.
        /// </summary>
        protected override void DoTheWork()
        {
            //// Replace all the items we received in payload with the set
            //// we actually have on the platform.
            foreach (var itemStatusData in ReduceQueue().Where(i => i.ItemType != ProjectItemType.Snapshot))
            {
                var sceneToSave = this.generatorInstance.PublishSelection(this.InputData.OfType<BinaryProjectItemData>(), itemStatusData).FirstOrDefault();

                //// Ignore missing scenes.
                if (sceneToSave != null)
                {
                    //// Save to the proxy client.
                    this.sessionPosition.InputData.Add(new BinaryProjectItemData { ClientTagName = this.sessionPosition.Proxy.Details.TagName, Data = ClientDataHeader.ExtractDataheader(sceneToSave.Data), ItemName = sceneToSave.ItemName, ItemFileName = sceneToSave.ItemFileName });
                }
            }

            //// Do it.
            this.sessionPosition.Run();
        }
    }
}
