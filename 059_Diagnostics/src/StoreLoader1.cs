namespace PRIRORA.Diagnostics
{
	/// <summary>
	/// Represents a method that receives a <see cref="ProjectCollection"/> profiling instance.
	/// </summary>
	/// <param name="profile">The profiling instance.</param>
	internal delegate bool StoreLoader(ProjectCollection profile);
}
