namespace PRIRORA.LocalIO.GenericControl
{
	using System.Collections.Generic;
	using PRIRORA.ConsoleRouting.RemoteClientSupport;
	using PRIRORA.NetworkTypes;
	using PRIRORA.UtilsLib;

	/// <summary> Class that represent an I/O card's domain context.  It uses the card number to uniquely identify itself </summary>
	internal class InternalIOContext : RoutedDomainNamesServer.IContext
	{
		private readonly int cardNo;

		/// <summary> Constructor for the class InternalIOContext </summary>
		/// <param name = "cardNo">Card number of the I/O card related to this context</param>
		public InternalIOContext(int cardNo)
		{
			this.cardNo = cardNo;
		}

		/// <summary>
		/// An internal I/O card has no slave name servers, so this always yields an empty sequence.
		/// </summary>
		IEnumerable<RoutedDomainNamesServer> RoutedDomainNamesServer.IContext.Slaves
		{
			get
			{
				yield break;
			}
		}

		/// <summary>
		/// The card number plus the connector index identify the function, so two cards never
		/// collide on the same name.
		/// </summary>
		FunctionId RoutedDomainNamesServer.IContext.BuildFunctionId(string functionName, int connectorIndex)
		{
			return new FunctionId(functionName, AssignerRegularity.Slow, cardNo, connectorIndex);
		}
	}
}
