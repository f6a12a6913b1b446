/*
 * Constructing the class starts a background, below-normal-priority thread that builds a container
 * holding an offline-setup callback, connects it to the offline-setup service and stores the
 * result in the shared view-model imports instance.
 */
using PRIRORA.SolraLor.NetworkUIClient;
using PRIRORA.RemotingFramework;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Remote;
using PRIRORA.TempestDante.IODevice.OfflineSetup.ViewModels;
using PRIRORA.UtilsLib;
using System.Threading;

namespace PRIRORA.TempestDante.IODevice.OfflineSetup.NetworkUIClient
{
    public class ServicesInit
    {
        public ServicesInit()
        {
            OrderResource().Start();
        }
        static Thread OrderResource(){
			// IsBackground keeps this thread from holding the process open at exit.
			var thread = new Thread(AddCommand){ Name=typeof(ServicesInit).ToString(), IsBackground=true, Priority= ThreadPriority.BelowNormal} ;

			// Registered before the constructor calls Start on it.
			ThreadManager.Add(thread);

			return thread;
		}
        static void AddCommand()
        {
			ThreadManager.Add((string)null);

            ((RemotingFramework.Imports)ViewModels.Imports.Instance).StoreComponents(new Container()
                .Register(new OfflineSetupServiceCallback())
                .ConnectToService<IOfflineSetupService, IOfflineSetupServiceCallback, OfflineSetupServiceCallback>
                ());

		}
	}
}
