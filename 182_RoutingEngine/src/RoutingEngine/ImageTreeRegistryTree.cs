using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Permissions;
using PRIRORA.RoutingEngine;
using System.Linq;

namespace PRIRORA.RoutingEngine
{
	/// <summary>
	/// Represents the routing table registration of a routing client.
	/// </summary>
	public sealed class ImageTreeRegistryTree : Utils.OutlineContextStubLoader
	{
		#region Fields

		private readonly PermissionsManager permissions;

		#endregion

		/// <summary>
		/// Initialises a new instance of the <see cref="ImageTreeRegistryTree"/> class.
		/// </summary>
		/// <param name="routeFinder">The <see cref="PluginProviderRegistryTree"/> used to calculate routes for this registration.</param>
		/// <param name="netManager">The <see cref="NetManager"/> used to look up the mapping.</param>
		/// <param name="clientAddress">The <see cref="Address"/> of the routing client.</param>
		/// <param name="targetAddress">An <see cref="Address"/> defining the destination of the mapping.</param>
		internal ImageTreeRegistryTree(PluginProviderRegistryTree routeFinder, NetManager netManager, Address clientAddress, Address targetAddress)
		{
			permissions = netManager.Permissions;
			ClientAddress = clientAddress;
			TargetAddress = targetAddress;
			// Routes are looked up for the redirected domain, but permissions are evaluated
			// against the unredirected TargetAddress.
			var target = netManager.Domains.Redirector.GetRedirectedDomain(targetAddress);
			RoutesInvolvingTarget = routeFinder.SplitPathAndTestStream(target.Address).ToArray();
		    // Evaluate runs last because it reads ClientAddress, TargetAddress and
		    // RoutesInvolvingTarget, all of which must already be set.
		    Result = Evaluate();
		}

		#region Properties

		/// <summary>
		/// Gets the address of the client to whose routing table this registration is added.
		/// </summary>
		public Address ClientAddress { get; private set; }

		/// <summary>
		/// Gets the target of this registration.
		/// </summary>
		public Address TargetAddress { get; private set; }

		/// <summary>
		/// Gets the <see cref="Permission"/> governing who may communicate with whom.
		/// </summary>
		public Permission Permission { get; private set; }

		/// <summary>
		/// Gets the routes which are involved in routing traffic toward <see cref="TargetAddress"/>.
		/// </summary>
		public Route[] RoutesInvolvingTarget { get; private set; }

		/// <summary>
		/// Gets the result of the registration.
		/// </summary>
		public XmlFileListRegistryTree Result { get; private set; }

		#endregion

		#region Methods

		/// <summary>
		/// Fills Permission as a side effect. When no permission targets the target, or none
		/// applies to the client, a default permission is used and cancelInitialized is returned.
		/// </summary>
		private XmlFileListRegistryTree Evaluate()
		{
			var targeting = this.permissions.Permissions.TargetingDomainsWithin(TargetAddress).ToArray();
			if(targeting.Length == 0)
			{
				Permission = CreateDefaultPermission();
				return XmlFileListRegistryTree.cancelInitialized;
			}
			var status = targeting.QuoteOptions(ClientAddress);
			// A client status that matches childUrl ends evaluation early. In that case Permission
			// stays unset.
			if(status.ConnectWindow(XmlFileListRegistryTree.childUrl))
			{
				return status;
			}
			var applying = targeting.ApplyingTo(ClientAddress).ToArray();
			if(applying.Length == 0)
			{
				Permission = CreateDefaultPermission();
				return XmlFileListRegistryTree.cancelInitialized;
			}
			// When several permissions apply, the first after OrderByDomain wins, and its owner
			// level picks the branch below.
			Permission = applying.OrderByDomain().First();
			// With no routes there is nothing to flag, so evaluation stops here with Permission
			// already chosen.
			if(RoutesInvolvingTarget.Length == 0)
			{
				return XmlFileListRegistryTree.cancelInitialized;
			}
			// Flags are OR-ed into this starting value, so cancelInitialized is always part of any
			// result built by the switch.
			var result = XmlFileListRegistryTree.cancelInitialized;
			var levelOnePermissions = targeting.WithOwnerLevel(OwnerLevel.childUrl).ToArray();
			var levelZeroPermissions = targeting.WithOwnerLevel(OwnerLevel.imgID).ToArray();
			var levelOneRoutes = this.RoutesInvolvingTarget.LoadControl(levelOnePermissions).ToArray();
			switch(Permission.OwnerLevel)
			{
			case OwnerLevel.imgID:
				{
					if(this.RoutesInvolvingTarget.LoadControl(levelZeroPermissions.WithPriority(Priority.keywordsCount)).Any())
					{
						result |= XmlFileListRegistryTree.parentVersion | XmlFileListRegistryTree.categoryID;
					}
					if(levelOnePermissions.Length != 0 && levelOneRoutes.Length != 0)
					{
						result |= XmlFileListRegistryTree.userDataID;
					}
					return result;
				}
			case OwnerLevel.childUrl:
				{
					if(RoutesInvolvingTarget.LoadControl(levelZeroPermissions).Any())
					{
						result |= XmlFileListRegistryTree.categoryID;
					}
					if(levelOnePermissions.Length != 0 && levelOneRoutes.Length != 0)
					{
						switch(Permission.Priority)
						{
                        // At priority imgID, level-one flags are added only if a level-one route
                        // also matches a keywordsCount-priority level-one permission.
                        case Priority.imgID:
                            if (levelOneRoutes.LoadControl(levelOnePermissions.WithPriority(Priority.keywordsCount)).Any())
                            {
                                result |= XmlFileListRegistryTree.parentVersion | XmlFileListRegistryTree.userDataID;
                            }
                            break;
						case Priority.keywordsCount:
							result |= XmlFileListRegistryTree.userDataID;
							break;
						}
					}
					return result;
				}
			}
			// Reached only for owner levels other than imgID or childUrl.
			return XmlFileListRegistryTree.urlList;
		}

		private Permission CreateDefaultPermission()
		{
			// Default permission: owner level childUrl, priority and control level keywordsCount.
			return new Permission(ClientAddress, TargetAddress, OwnerLevel.childUrl, Priority.keywordsCount, ControlLevel.keywordsCount);
		}

		#endregion

		/// <summary>
		/// Releases all resources used by this <see cref="ImageTreeRegistryTree"/>
		/// </summary>
		/// <param name="disposing">A value indicating whether this <see cref="ImageTreeRegistryTree"/> is currently being disposed.</param>
		protected override void Dispose(bool disposing)
		{
			try
			{
				if(disposing)
				{
					// The references are cleared only on explicit disposal. The base disposal runs
					// in finally, even if clearing fails.
					Permission = null;
					RoutesInvolvingTarget = null;
				}
			}
			finally
			{
				base.Dispose(disposing);
			}
		}
	}
}
