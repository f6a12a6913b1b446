namespace PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation
{
    /// <summary>
    /// This type is an abstraction of what constitutes a resolution required to promote a resolution strength of None to Weak or Weak to Strong.
    /// </summary>
    public struct Resolution
    {
        #region Data

        /// <summary>
        /// The resolution strength's backing data; if the strength is none, the flags are none; if the strength is weak or indeterminate, 
        /// the flags may have Id or Name; if the strength is strong, the flags will have both Id and Name.
        /// </summary>
        private readonly ResolutionFlags flags;

        /// <summary>
        /// The flags which together constitute a strong resolution.
        /// </summary>
        const ResolutionFlags defaultFlags = ResolutionFlags.Id | ResolutionFlags.Name;

        /// <summary>
        /// The strength of the resolution, with the <see cref="ResolutionFlags"/> being its backing data.
        /// </summary>
        private readonly ResolutionStrength strength;

        #endregion

        #region Construction

        /// <summary>
        /// Initializes a new instance of the <see cref="Resolution"/> struct based on its strength.
        /// </summary>
        /// <param name="desiredStrength">The intent of the resolution's construction.</param>
        private Resolution(ResolutionStrength desiredStrength)
        {
            this.strength = desiredStrength;
            // Flags stay None for the named strengths None and Indeterminate. Because of that,
            // Flags alone cannot tell them apart, so use Strength.
            flags = ResolutionFlags.None;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Resolution"/> struct given existing data to
        /// deduce a strength.
        /// </summary>
        /// <param name="flags">The <see cref="ResolutionFlags"/> upon which a resolution is based.</param>
        public Resolution(ResolutionFlags flags)
            : this()
        {
            this.flags = flags;
            // Strength is Strong only when both Id and Name are present. None gives None, and any
            // other set gives Weak. For example, Id gives Weak, and Id together with Name gives
            // Strong.
            strength = flags.Equals(defaultFlags) ? ResolutionStrength.Strong
                : flags.Equals(ResolutionFlags.None) ? ResolutionStrength.None : ResolutionStrength.Weak;
        }

        #endregion

        #region Statics

        /// <summary>
        /// A projecting resolution which neither has a match nor expects to soon.
        /// </summary>
        public static readonly Resolution None = new Resolution(ResolutionStrength.None);

        /// <summary>
        /// A resolution which has some number of weak and/or strong matches closely competing with one another; 
        /// this indicates it is desirable to either wait for disambiguating factors to appear, or else for a user who can
        /// disambiguate the choice to do so.
        /// </summary>
        public static readonly Resolution Indeterminate = new Resolution(ResolutionStrength.Indeterminate);

        #endregion

        #region Properties
        /// <summary>
        /// The resolution flags backing this resolution's strength.
        /// </summary>
        public ResolutionFlags Flags => flags;

        /// <summary>
        /// The strength of the resolution.
        /// </summary>
        public ResolutionStrength Strength => strength;
        #endregion
    }
}
