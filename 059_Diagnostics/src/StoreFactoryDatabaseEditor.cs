namespace PRIRORA.Diagnostics {

	/// <summary>
	/// Filters method calls.
	/// </summary>
	delegate bool StoreFactoryDatabaseEditor(ViewSetDatabaseEditor profile);
}
