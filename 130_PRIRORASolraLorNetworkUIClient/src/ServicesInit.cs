/*
 * Builds the client's service container on a background thread at below-normal priority. It
 * connects to the remote services, creates the tag and domain caches, and hands the finished
 * container to Imports.Instance.StoreComponents. Registration order matters, because later entries
 * read earlier ones from the container.
 */
using System.Threading;
using PRIRORA.SolraLor.Remote;
using PRIRORA.SolraLor.Remote.Domains;
using PRIRORA.SolraLor.Remote.Logicals;
using PRIRORA.SolraLor.Remote.Tagging;
using PRIRORA.SolraLor.ViewModels;
using PRIRORA.UtilsLib;

namespace PRIRORA.SolraLor.NetworkUIClient
{
	public class ServicesInit
	{
		#region DECLARE CONSTRUCTORS

		public ServicesInit()
		{
			// Returns at once, and the container is stored only when the thread finishes, so
			// callers cannot assume it is ready once construction ends.
			CreateInitThread().Start();
		}

		#endregion



		#region IMPLEMENT METHODS

		private static Thread CreateInitThread()
		{
			Thread t = new Thread(InitServices)
			{
				Name = typeof(ServicesInit).ToString(),
				IsBackground = true,
				Priority = ThreadPriority.BelowNormal
			};
			ThreadManager.Add(t);

			return t;
		}

		private static void InitServices()
		{
			ThreadManager.Add();

			Imports imports = Imports.Instance;

			imports.StoreComponents(
				new Container()													// Services
				.Register(new NetQueryServiceCallback())
				.ConnectToService<INetQueryService, INetQueryServiceCallback, NetQueryServiceCallback>()
				.ConnectToService<IDomainsManagementService>()					
				.ConnectToService<ILogicalsFactoryService>()					
				.ConnectToService<ITaggingService>()							
				.ConnectToService<ITagFactoryService>()


				.RegisterComponent(CreateGlobalTagsCache)

				.RegisterComponent(CreateDomainsCache)
			);

		}


		private static GlobalTagsCache CreateGlobalTagsCache(Container container)
		{
			return new GlobalTagsCache(
				container.Get<IAccessesService<INetQueryService>>(),
				container.Get<NetQueryServiceCallback>());
		}

		/// <summary>
		/// Needs GlobalTagsCache, so it must be registered after CreateGlobalTagsCache in the
		/// chain.
		/// </summary>
		private static DomainsCache CreateDomainsCache(Container container)
		{
			return new DomainsCache(
				container.Get<IAccessesService<INetQueryService>>(),
				container.Get<NetQueryServiceCallback>(),
				container.Get<GlobalTagsCache>()
				);
		}
		

		#endregion
	}
}
