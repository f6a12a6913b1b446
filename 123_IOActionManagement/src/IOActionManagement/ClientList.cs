namespace IOActionManagement
{
    using System;

    using PRIRORA.TalbeVik.InputActionLib;

    /// <summary>
    ///     Represents list of GPI input actions
    /// </summary>
    internal sealed class ClientList : ActivatorAttribute<GpiInputAction>
    {
        #region Static Fields

        /// <summary>
        ///     <see cref="ClientList" /> instance
        /// </summary>
        private static readonly Lazy<ClientList> Instance;

        /// <summary>
        ///     Delegate for <see cref="Lazy{T}" /> constructor
        /// </summary>
        private static Func<ClientList> valueFactory;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ClientList"/> class
        /// </summary>
        private ClientList()
        {
        }

        #endregion

        #region Constructors and Destructors

        /// <summary>
        ///     Initializes static members of the <see cref="ClientList" /> class
        /// </summary>
        static ClientList()
        {
            // The factory is set only when still null, so the Lazy wrapper always has a delegate
            // to create the single instance.
            if (valueFactory == null)
            {
                valueFactory = GetInstance;
            }

            // Lazy with default settings is thread-safe, so only one ClientList is ever built,
            // even under concurrent first access.
            Instance = new Lazy<ClientList>(valueFactory);
        }

        #endregion

        #region Public Properties

        /// <summary>
        ///     Gets the <see cref="ClientList" /> instance
        /// </summary>
        public static ClientList DisconnectBookmark
        {
            get
            {
                // The first read builds the instance; every later read returns the same object.
                return Instance.Value;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        ///     Provides gateway to the private default constructor
        /// </summary>
        /// <returns>
        ///     <see cref="ClientList" /> instance
        /// </returns>
        private static ClientList GetInstance()
        {
            // This private factory lets Lazy call the private constructor without making it
            // public.
            return new ClientList();
        }

        #endregion
    }
}
