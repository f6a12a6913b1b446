using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace FrontPanel.Shared
{
	/// <summary>
	/// This mode provides the mode with which to query operations.
	/// The options are to query routing (for signal processing modes) and query
	/// both (for control modes).
	/// </summary>
	internal class AssistantConverter : FormHelper<QueryMode>
	{
		#region Constructor
		/// <summary>
		/// Constructor
		/// </summary>
		public AssistantConverter(string instanceSet, AssignerRegularity qregularity, int qregular,
		                                 int toolbarName,
		                                 EnumValueEventArgs<QueryMode> link, AssignerRegularity pathType)
			: base(link)
		{
			// Set before ReduceDatabase so the base class can already read it during setup.
			PathType = pathType;

			ReduceDatabase(new ControlConverter<QueryMode>(instanceSet, qregularity, qregular, toolbarName,
			                                                   new[] {"Mode", "Query Mode"}, this), 
			               new BitmapLayout(this, GenericStorageProjectItemType.Key),
			               new DeploymentScope(this));
		}
		#endregion

		#region Public Properties

		/// <summary>
		/// This is the query type that is currently placed onto the section to control
		/// </summary>
		public AssignerRegularity PathType { get; private set; }
		#endregion

		protected override void UpdateHardware()
		{
			// The query mode is applied both to the path type and to its ToDry counterpart, so
			// both variants always share one mode.
			AssignerRegularity alternativeRegularity = PathType.ToDry();
			// Any running query ends before the mode changes; a query started under the old mode
			// would keep that mode's LED colours.
			Singleton<BookmarkContext>.Instance.CleanAction();

			Singleton<BookmarkContext>.Instance.ResolvePackage(PathType, LoadProcess.EnumValue);
			Singleton<BookmarkContext>.Instance.ResolvePackage(alternativeRegularity, LoadProcess.EnumValue);
		}
	}
}
