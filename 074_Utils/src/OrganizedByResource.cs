using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.ComponentModel.Composition;

namespace PRIRORA.UtilsLib
{
    /// <summary>
    /// Disposable base class of composed parts.
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly")]
    public abstract class ComponentConverter : IDisposable
    {
        /// <summary>
        /// Finalizer.
        /// </summary>
        ~ComponentConverter()
        {
            // The finalizer passes false, so overrides must not touch managed objects on that
            // path.
            LoadQueue(false);
        }

        /// <summary>
        /// Releases the managed resources.
        /// </summary>
        public void Dispose()
        {
            // Dispose does not call GC.SuppressFinalize, so the finalizer still runs later with
            // disposing false.
            LoadQueue(true);
        }

        /// <summary>
        /// Releases resources.
        /// </summary>
        /// <param name="disposing">true to release managed resources.</param>
        protected virtual void LoadQueue(bool disposing)
        { }
    }

    /// <summary>
    ///The base class of T类型扩展类，设立MEF组合引擎的入口。
    /// For T, Add [PartCreationPolicy(CreationPolicy.NonShared)]连接到模块看得到的签名组合。
    /// </summary>
    /// <typeparam name="T">类型</typeparam>
    public class StreamScope<T> : ComponentConverter, IPartImportsSatisfiedNotification
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="StreamScope&lt;T&gt;"/> class.
        /// </summary>
        public StreamScope()
        { }

        /// <summary>
        /// 类型集合属性
        /// </summary>
        [ImportMany]
        private IEnumerable<T> services;

        #region IPartImportsSatisfiedNotification members

        /// <summary>
        /// Called when [imports satisfied].
        /// </summary>
        void IPartImportsSatisfiedNotification.OnImportsSatisfied()
        {
            // MEF calls this once all imports are set, so overrides of ProcessDrive can rely on
            // services being filled.
            ProcessDrive();
        }

        #endregion IPartImportsSatisfiedNotification members

        /// <summary>
        /// Processes the definite service.
        /// </summary>
        protected virtual void ProcessDrive()
        { }

        /// <summary>
        /// Gets the service instance.
        /// </summary>
        /// <value>The service instance.</value>
        public IEnumerable<T> DisconnectReference
        {
            get
            {
                // This is null before composition and after Dispose.
                return services;
            }
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        /// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
        protected override void LoadQueue(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    services = null;
                }
            }
            finally
            {
                // The base call sits in finally, so the base still releases even if the override
                // throws.
                base.LoadQueue(disposing);
            }
        }
    }
}
