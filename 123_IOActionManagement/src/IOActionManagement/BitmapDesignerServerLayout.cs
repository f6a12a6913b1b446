namespace IOActionManagement
{
    using System;
    using PRIRORA.TalbeVik.InputActionLib;

    /// <summary>
    /// Input action manager for MIDI actions
    /// </summary>
    internal sealed class BitmapDesignerServerLayout
        : AssemblyTreeServerLayout<MidiInputAction>
    {
        #region Ctor

        /// <summary>
        /// Initializes a new instance of the <see cref="BitmapDesignerServerLayout"/> class.
        /// This method is marked as private in order to hide the underlying implementation.
        /// Singleton pattern is implemented using lazy initialization.
        /// </summary>
        private BitmapDesignerServerLayout()
        {
        }
        #endregion

        #region Singleton implementation

        /// <summary>
        /// Singleton implementation
        /// </summary>
        private static readonly Lazy<BitmapDesignerServerLayout> instance = new Lazy<BitmapDesignerServerLayout>(CreateInstance);

        /// <summary>
        /// Singleton Instance property
        /// </summary>
        public static BitmapDesignerServerLayout UpdateDisk
        {
            // Lazy<T> with the default mode builds the single instance thread-safely on first
            // access.
            get { return instance.Value; }
        }

        /// <summary>
        /// Instance creator
        /// </summary>
        /// <returns>BitmapDesignerServerLayout instance</returns>
        private static BitmapDesignerServerLayout CreateInstance()
        {
            // Passed as a method group so the private constructor is reachable from the Lazy
            // factory.
            return new BitmapDesignerServerLayout();
        }
        #endregion
    }
}
