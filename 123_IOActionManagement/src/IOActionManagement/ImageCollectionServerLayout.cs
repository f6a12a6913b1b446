namespace IOActionManagement
{
    using System;
    using PRIRORA.TalbeVik.OutputActionLib;

    /// <summary>
    /// Output action manager for MIDI output actions
    /// </summary>
    internal class ImageCollectionServerLayout
        : MenuItemInfoServerLayout<MidiOutputAction>
    {
        #region Ctor

        /// <summary>
        /// Initializes a new instance of the <see cref="ImageCollectionServerLayout"/> class.
        /// This method is marked as private in order to hide the underlying implementation.
        /// Singleton pattern is implemented using lazy initialization.
        /// </summary>
        private ImageCollectionServerLayout()
        {
        }
        #endregion

        #region Singleton implementation

        /// <summary>
        /// Singleton implementation
        /// </summary>
        private static readonly Lazy<ImageCollectionServerLayout> instance = new Lazy<ImageCollectionServerLayout>(CreateInstance);

        /// <summary>
        /// Singleton Instance property
        /// </summary>
        public static ImageCollectionServerLayout UpdateDisk
        {
            // Built thread-safely on first access through Lazy<T> with the default mode; every
            // later access returns the same instance.
            get { return instance.Value; }
        }

        /// <summary>
        /// Instance creator
        /// </summary>
        /// <returns>ImageCollectionServerLayout instance</returns>
        private static ImageCollectionServerLayout CreateInstance()
        {
            // The private constructor keeps this factory the only way to create an instance.
            return new ImageCollectionServerLayout();
        }
        #endregion
    }
}
