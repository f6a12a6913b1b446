/*
 * Declares the lookup delegate Client uses to map component types to subscriber info; Client
 * passes null to request every subscriber.
 */
using System.Collections.Generic;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.Diagnostics;
using PRIRORA.CmdInterp;
using static PRIRORA.CmdInterp.ResultOutput;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.AssignerNetworked {
	internal sealed partial class Client {
		public delegate Dictionary<ComponentType, AssignerSubscriberInfo> GetProxySubscriber
			(ComponentType[] componentType);
	}
}
