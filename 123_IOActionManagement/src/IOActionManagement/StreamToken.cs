namespace IOActionManagement
{
    using System;

    using PRIRORA.TalbeVik.InputActionLib;

    /// <summary>
    ///     Represents list of MIDI input actions
    /// </summary>
    internal sealed class StreamToken : ActivatorAttribute<MidiInputAction>
    {
        #region Static Fields

        /// <summary>
        ///     <see cref="StreamToken" /> instance
        /// </summary>
        private static readonly Lazy<StreamToken> Instance;

        /// <summary>
        ///     Delegate for <see cref="Lazy{T}" /> constructor
        /// </summary>
        private static Func<StreamToken> valueFactory;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="StreamToken"/> class
        /// </summary>
        private StreamToken()
        {
            
        }
        #endregion

        #region Constructors and Destructors

        /// <summary>
        ///     Initializes static members of the <see cref="StreamToken" /> class
        /// </summary>
        static StreamToken()
        {
            // Falls back to the private factory so the Lazy wrapper always has a delegate.
            if (valueFactory == null)
            {
                valueFactory = GetInstance;
            }

            // The Lazy wrapper builds exactly one StreamToken, on first access.
            Instance = new Lazy<StreamToken>(valueFactory);
        }

        #endregion

        #region Public Properties

        /// <summary>
        ///     Gets the <see cref="StreamToken" /> instance
        /// </summary>
        public static StreamToken DisconnectBookmark
        {
            get
            {
                // The shared MIDI registry that NetworkSet reads and changes.
                return Instance.Value;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        ///     Provides gateway to the private default constructor
        /// </summary>
        /// <returns>
        ///     <see cref="StreamToken" /> instance
        /// </returns>
        private static StreamToken GetInstance()
        {
            // Gives Lazy access to the private constructor.
            return new StreamToken();
        }

        #endregion
    }
}
