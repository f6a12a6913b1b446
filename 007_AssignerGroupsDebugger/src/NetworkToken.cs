/*
 * Holds a RootNodeType set in the constructor and, when BuildAssistant is called, passes it to
 * JoinClient on the GroupDebugger singleton. The private property only wraps that field.
 */
using PRIRORA.AssignerGroups;
using PRIRORA.UtilsLib;

namespace AssignerGroups.Debugger
{
	internal class NetworkToken : ActivityConverter
	{
		private RootNodeType rootNodeType;
		public NetworkToken( RootNodeType nodeType )
		{
			RootNodeType = nodeType;
		}

		#region Private Properties

		private RootNodeType RootNodeType
		{
			get
			{
				return rootNodeType;
			}

			set
			{
				rootNodeType = value;
			}
		}

		#endregion Private Properties

		#region Public Methods

		public void BuildAssistant()
		{
			Singleton<GroupDebugger>.Instance.JoinClient( RootNodeType );
		}

		#endregion Public Methods
	}
}
