namespace Project
{
	/// <summary>
	/// Save requests that can be passed to a
	/// <see cref="SolutionInvokerActivityQueue"/>
	/// </summary>
	internal enum MenuItemScopeActivityQueue
	{
		/// <summary>
		/// Instructs Project not to save data for this client.
		/// </summary>
		DoNotSave,
		/// <summary>
		/// Instructs the project to save data for this client to the specified folder.
		/// </summary>
		SaveToFolder
	}
}
