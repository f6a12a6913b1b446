namespace PRIRORA.TempestDante.NetworkConfig
{
	/// <summary>
	/// Extension methods upon <see cref="IProvidesConfiguredInterfaces"/>.
	/// </summary>
	public static class ProvidesConfiguredInterfacesExtensions
	{
		/// <summary>
		/// Determines whether this instance is not to proceed to access <see cref="IProvidesConfiguredInterfaces.ConfiguredInterfaces"/> due to <see cref="IProvidesConfiguredInterfaces.InitialisationMode"/> being <see cref="ConfigurationMode.None"/>.
		/// </summary>
		/// <param name="provider">The provider.</param>
		/// <returns><c>true</c> if do not configure; otherwise, <c>false</c>.</returns>
		public static bool DoNotConfigure(this IProvidesConfiguredInterfaces provider)
		{
			// Only the None mode stops configuration; every other mode lets callers continue.
			return provider.InitialisationMode == ConfigurationMode.None;
		}

		/// <summary>
		/// Determines whether this instance is still waiting to proceed to access <see cref="IProvidesConfiguredInterfaces.ConfiguredInterfaces"/> due to <see cref="IProvidesConfiguredInterfaces.InitialisationMode"/> being <see cref="ConfigurationMode.ToSpecification"/> but <see cref="IProvidesConfiguredInterfaces.ConfiguredInterfaces"/> being unset.
		/// </summary>
		/// <param name="provider">The provider.</param>
		/// <returns><c>true</c> if waiting for settings; otherwise, <c>false</c>.</returns>
		public static bool IsStillWaitingForSpecification(this IProvidesConfiguredInterfaces provider)
		{
			// Waiting requires both conditions; in ToSpecification mode with interfaces set, or in
			// any other mode, this is false.
			return provider.InitialisationMode == ConfigurationMode.ToSpecification && provider.ConfiguredInterfaces == null;
		}
	}
}
