using System;

namespace PRIRORA.UtilsLib
{
    /// <summary>
    /// This is the base disposable type. Subclasses override DeployBuilder, and the finaliser
    /// passes false so that managed objects are skipped.
    /// </summary>
    public abstract class TextFileHelper : IDisposable
    {
        /// <summary>
        /// Initializes a new instance of the TextFileHelper class.
        /// </summary>
        protected TextFileHelper()
        {
        }

        /// <summary>
        /// A finaliser that ensures the instance is disposed.
        /// </summary>
        ~TextFileHelper()
        {
            this.DeployBuilder(false);
        }

        /// <summary>
        /// Disposes this instance.
        /// </summary>
        public void Dispose()
        {
            // GC.SuppressFinalize is not called here, so the finaliser still runs later and
            // DeployBuilder is then called again with false.
            this.DeployBuilder(true);
        }

        /// <summary>
        /// Disposes of this instance.
        /// </summary>
        /// <param name="isDisposing">
        /// If true then managed objects should be disposed.
        /// </param>
        protected virtual void DeployBuilder(bool isDisposing)
        {
        }
    }
}
