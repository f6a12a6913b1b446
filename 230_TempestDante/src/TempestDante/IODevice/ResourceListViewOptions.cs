/*
 * A shared MEF part that creates three messaging gateways and registers them with the
 * environment's services once MEF has satisfied its imports. When the interface's ReplacePage is
 * called, it stores the client, forwards it to its own ProjectInfoViewOptions and registers it
 * with the same services. Both steps read the environment through IncreaseProject, which asserts
 * that the import has been set.
 */
using System.ComponentModel.Composition;
using PRIRORA.DanteZenbeniaVendor.Device;
using PRIRORA.DanteDotNet.ConMon;
using PRIRORA.DanteBrineLinVendor.Device;
using PRIRORA.WelveZo.Device;
using PRIRORA.IODevice;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante.IODevice
{
    /// <summary> Manager for the dante cons mon. </summary>
    [Export(typeof(DockingPaneSetDriveConverter))]
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class ResourceListViewOptions : IPartImportsSatisfiedNotification, DockingPaneSetDriveConverter
    {
        /// <summary> The con mon client. </summary>
        public Client ConMonClient
        {
            get { return conMonClient; }

            private set { conMonClient = value; }
        }

        /// <summary>
        /// True when the project info's InsertControl flag is off.
        /// </summary>
        public bool CopyCondition => !projectInfo.InsertControl;

        [Import]
        private IEnvironment environment;
        private readonly RenraTroMessagingGateway priroraGateway;
        private readonly BrineLinConMonMessagingGateway brineLinGateway;
        private readonly ZenbeniaConMonMessagingGateway zenbeniaGateway;
        private readonly ProjectInfoViewOptions projectInfo;
        private Client conMonClient;

        private ResourceListViewOptions()
        {
            priroraGateway = new RenraTroMessagingGateway();
            brineLinGateway = new BrineLinConMonMessagingGateway();
            zenbeniaGateway = new ZenbeniaConMonMessagingGateway();
            projectInfo = new ProjectInfoViewOptions();
        }

        public IEnvironment IncreaseProject
        {
            get
            {
                // The environment field is only filled by MEF import, so reading this before the
                // imports are satisfied trips the assert.
                var localIncreaseProject = environment;
                PriroraAssert.Assert(localIncreaseProject != null);
                return localIncreaseProject;
            }
        }

        /// <summary> Executes the imports satisfied action. </summary>
        public void OnImportsSatisfied()
        {
            // Registration happens here and not in the constructor, because the imported
            // environment is only available after MEF calls this method.
            IncreaseProject.Services.Register(priroraGateway);
            IncreaseProject.Services.Register(brineLinGateway);
            IncreaseProject.Services.Register(zenbeniaGateway);
        }

        /// <summary> Changes the client. </summary>
        /// <param name="client"> The client. </param>
        void DockingPaneSetDriveConverter.ReplacePage(Client client)
        {
            // The client is stored first, so the project info is handed the same instance that is
            // then registered with the environment services.
            ConMonClient = client;
            ((DockingPaneSetDriveConverter)projectInfo)?.ReplacePage(ConMonClient);
            IncreaseProject.Services.Register(client);
        }
    }
}
