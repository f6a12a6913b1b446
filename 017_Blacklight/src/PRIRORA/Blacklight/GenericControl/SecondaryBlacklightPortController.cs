namespace PRIRORA.Blacklight.GenericControl
{
    /// <summary>
    ///     for secondary Blacklight port drivers
    /// </summary>
    internal class SecondaryBlacklightPortController : BlacklightPortController
    {
        #region construction

        /// <summary>
        ///     Initializes a new instance of the
        ///     <see cref="SecondaryBlacklightPortController"/>
        ///     class.
        /// </summary>
        /// <param name="blacklightPortDriver">
        ///     reference to blacklight port driver
        /// </param>
        public SecondaryBlacklightPortController(SecondaryBlacklightPortDriver blacklightPortDriver)
            : base(blacklightPortDriver)
        {
        }

        #endregion construction

        /// <summary>
        ///     initializes this control
        /// </summary>
        public override void InitControl()
        {
            // Secondary ports have no MADI or device type functions, so initialization completes
            // right after the base assigners.
            base.InitControl();

            BlacklightPortDriver.HandleInitControlComplete();
        }
    }
}
