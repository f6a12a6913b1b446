namespace AssignerGroups.Debugger
{
	/// <summary>A request that can be published to the group debugger.</summary>
	internal interface PackageQueue
	{
		/// <summary>
		/// Called when the queued request is acted on; each implementation forwards its stored node
		/// to the shared debugger.
		/// </summary>
		void CheckComponent();
	}
}
