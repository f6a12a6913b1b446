using System.Collections.Generic;
using System.Linq;
using PRIRORA.ProjectLib;

// ReSharper disable once CheckNamespace
namespace Project
{
	/// <summary>
	/// Runs one client work element per data item, in reverse order.
	/// </summary>
	class ComponentLayoutConditionInfo : OutlineResolverConditionInfo
	{
		/// <summary>
		/// Ctor.
		/// </summary>
		/// <param name="parent">Owning WE</param>
		/// <param name="backgroundTag">Background process tag for notifications</param>
		/// <param name="proxy">Client to send the requests to</param>
		public ComponentLayoutConditionInfo(WorkElement parent, string backgroundTag, ProxyClient proxy)
			: base(parent, backgroundTag, proxy)
		{
		}

		/// <summary>
		/// Main work function.
		/// </summary>
		protected override void DoTheWork()
		{									
			// if there are 100 more WE added to the tree here, so much the better, just run them.
			foreach (WorkElement we in GetWorkElements())
			{
				// Elements run one after another, and the description of each is added to
				// FeedbackData after it finishes.
				we.Run();
				FeedbackData.Add(new WorkElementStringData { StringData = we.Info.UserDescription });
			}
		}

		/// <summary>
		/// Gets the collection of sequential Workelements, lots of separate monolithic WEs for each item of data.
		/// </summary>
		/// <returns>The collection</returns>
		private IEnumerable<WorkElement> GetWorkElements()
		{
			List<WorkElement> workElements = new List<WorkElement>();

			// if possible you would leave these alone, as the host depends bizarrely on save-restore order!!!
			List<ProjectItemStatusData> whatToSeed = ReduceCommand();
			// Items are processed in the reverse of the order ReduceCommand returns them; the host
			// depends on this order.
			whatToSeed.Reverse();
			workElements.AddRange(CreateClientWorkElements(whatToSeed));

			return workElements;
		}

		/// <summary>
		/// Creates a list of WEs for the data clients.
		/// </summary>
		/// <param name="saveRequests">Data to process</param>
		/// <returns>List of WEs</returns>
		private IEnumerable<ClientWorkElement> CreateClientWorkElements(IEnumerable<ProjectItemStatusData> saveRequests)
		{
			// ToList builds every work element now rather than as each one is enumerated.
			return saveRequests.Select(CreateClientWorkElement).ToList();			
		}

		/// <summary>
		/// Creates a WE for the data handler
		/// </summary>
		/// <param name="data">The data item</param>
		/// <returns>The WE</returns>
		private ClientWorkElement CreateClientWorkElement(ProjectItemStatusData data)
		{
			return new ClientWorkElement(this, Proxy, new SafeShutdownWorkRequest(data.ItemName, Proxy.Details.TagName));
		}
	}
}
