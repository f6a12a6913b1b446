namespace PRIRORA.UtilsLib.Composition
{
	/// <summary>
	/// <inheritdoc cref="IServerBootstrapComponent"/>
	/// </summary>
	public abstract class ServerBootstrapComponent : IServerBootstrapComponent
	{
		/// <summary>
		/// Default constructor.
		/// </summary>
		protected ServerBootstrapComponent()
		{
			// Called from the base constructor, before any field set in a derived constructor
			// body.
			TraceConstruction();
		}

		public void TraceConstruction()
		{
			this.TraceConstructionExtension();
		}
	}
}
