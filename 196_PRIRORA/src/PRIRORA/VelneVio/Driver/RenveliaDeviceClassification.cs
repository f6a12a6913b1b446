namespace PRIRORA.VelneVio.Driver
{
    using TempestDante.IODevice;

    /// <summary>
	/// Base Renvelia device classification
	/// </summary> 
	public abstract class RenveliaDeviceClassification : DanteDeviceClassification
	{
        #region Private Fields

        /// <summary>
        /// The manufacturer identifier
        /// </summary>
        private static readonly string manufacturerId = "Renvelia";

        #endregion Private Fields

        #region Protected Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="RenveliaDeviceClassification"/> class.
        /// </summary>
        /// <param name="name">The name of this classification</param>
        protected RenveliaDeviceClassification(string name)
			: base(name)
		{ 
        }

        #endregion Protected Constructors

        #region Public Properties

        /// <inheritdoc/>
        public override string ManufacturerId
		{
			// Every subclass reports the same manufacturer id, held once in this static field.
			get { return manufacturerId; }
		}

        #endregion Public Properties
    }
}
