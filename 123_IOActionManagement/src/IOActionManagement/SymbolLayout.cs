namespace IOActionManagement
{
    using System;

    using PRIRORA.TalbeVik.OutputActionLib;

    /// <summary>
    ///     Represents list of GPI output actions
    /// </summary>
    internal class SymbolLayout : ControlService<GpiOutputAction>
    {
        #region Static Fields

        /// <summary>
        ///     <see cref="SymbolLayout" /> instance
        /// </summary>
        private static readonly Lazy<SymbolLayout> Instance;

        /// <summary>
        ///     Delegate for <see cref="Lazy{T}" /> constructor
        /// </summary>
        private static Func<SymbolLayout> valueFactory;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="SymbolLayout"/> class
        /// </summary>
        private SymbolLayout()
        {
        }
        #endregion

        #region Constructors and Destructors

        /// <summary>
        ///     Initializes static members of the <see cref="SymbolLayout" /> class
        /// </summary>
        static SymbolLayout()
        {
            // Makes sure the Lazy wrapper always has a factory.
            if (valueFactory == null)
            {
                valueFactory = GetInstance;
            }

            // A thread-safe Lazy builds the single shared GPI output list.
            Instance = new Lazy<SymbolLayout>(valueFactory);
        }

        #endregion

        #region Public Properties

        /// <summary>
        ///     Gets the <see cref="SymbolLayout" /> instance
        /// </summary>
        public static SymbolLayout DisconnectBookmark
        {
            // The first access creates the instance; later accesses return the same one.
            get { return Instance.Value; }
        }

        #endregion

        #region Methods

        /// <summary>
        ///     Provides gateway to the private default constructor
        /// </summary>
        /// <returns>
        ///     <see cref="SymbolLayout" /> instance
        /// </returns>
        private static SymbolLayout GetInstance()
        {
            // Gives Lazy access to the private constructor.
            return new SymbolLayout();
        }

        #endregion
    }
}
