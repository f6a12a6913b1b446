namespace PRIRORA.SolraLor.Remote
{
    using Utils;

    /// <summary>
    /// Holds the <see cref="Utils.OutlineFactoryServerLayout"/> components, which may be set once, and passes
    /// them to callbacks once they are available.
    /// </summary>
    /// <remarks>
    /// All members of this class are thread-safe.
    /// </remarks>
    public class Imports : PRIRORA.UtilsLib.Singleton<Imports>
    {
        #region Delegates

        /// <summary>
        /// Defines the signature of methods capable of processing the imported components.
        /// </summary>
        /// <param name="importedComponents">
        /// The <see cref="Utils.OutlineFactoryServerLayout"/> instance holding the components.
        /// </param>
        public delegate void Callback(OutlineFactoryServerLayout importedComponents);

        #endregion

        #region Fields

        private readonly object syncRoot = new object();

        private OutlineFactoryServerLayout components;

        private Callback pendingCallbacks;

        #endregion

        #region Methods

        public void StoreComponents(OutlineFactoryServerLayout components)
        {
            Callback methods;
            lock (this.syncRoot)
            {
                if (null != this.components)
                {
                    throw new System.InvalidOperationException("Components may only be set once");
                }

                this.components = components;
                methods = this.pendingCallbacks;
            }

            try
            {
                if (null != methods)
                {
                    methods(components);
                }
            }
            finally
            {
                lock (this.syncRoot)
                {
                    this.pendingCallbacks = null;
                }
            }
        }

        public bool Call(Callback callback)
        {
            OutlineFactoryServerLayout outlineFactoryServerLayout;
            lock (this.syncRoot)
            {
                if (null == this.components)
                {
                    return false;
                }

                outlineFactoryServerLayout = this.components;
            }

            callback(outlineFactoryServerLayout);
            return true;
        }

        public Imports CallWhenReady(Callback callback)
        {
            OutlineFactoryServerLayout outlineFactoryServerLayout;
            lock (this.syncRoot)
            {
                if (null == this.components)
                {
                    this.pendingCallbacks += callback;
                    return this;
                }

                outlineFactoryServerLayout = this.components;
            }

            callback(outlineFactoryServerLayout);
            return this;
        }

        #endregion
    }
}
