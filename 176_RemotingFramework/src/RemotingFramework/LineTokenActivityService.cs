namespace PRIRORA.RemotingFramework
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.ServiceModel;

    /// <summary>
    /// RemotingFramework.LineTokenActivityService
    /// </summary>
    internal sealed class LineTokenActivityService : IEnumerable<OperationContext>, IDisposable
    {
        /// <summary>
        /// The service activity list.
        /// </summary>
        private List<OperationContext> categoryHeader;

        #region Constructors and Destructors

        /// <summary>
        ///    Initializes a new instance of the <see cref="LineTokenActivityService"/> class.
        /// </summary>
        public LineTokenActivityService()
        {
        }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// The create activity.
        /// </summary>
        /// <param name="categoryHeader">
        /// The context.
        /// </param>
        public void LoadActivity(OperationContext categoryHeader)
        {
            // The list is created on the first add, so every other member must treat a null list
            // as empty.
            if (this.categoryHeader == null)
            {
                this.categoryHeader = new List<OperationContext> { categoryHeader };
            }
            else
            {
                // Duplicates are kept; a context added twice must be removed twice.
                this.categoryHeader.Add(categoryHeader);
            }
        }

        /// <summary>
        /// The destroy activity.
        /// </summary>
        /// <param name="categoryHeader">
        /// The context.
        /// </param>
        public void IncreaseAction(OperationContext categoryHeader)
        {
            if (this.categoryHeader != null)
            {
                // Remove drops only the first matching context and does nothing if it is absent or
                // no list exists yet.
                this.categoryHeader.Remove(categoryHeader);
            }
        }

        /// <summary>
        /// The clear.
        /// </summary>
        public void CloseStub()
        {
            if (categoryHeader != null)
            {
                categoryHeader.Clear();
            }
        }

        #endregion

        #region Explicit Interface Methods

        /// <summary>
        /// The get enumerator.
        /// </summary>
        /// <returns>
        /// The <see cref="IEnumerator"/>.
        /// </returns>
        public IEnumerator<OperationContext> GetEnumerator()
        {
            if (categoryHeader == null)
            {
                // With no list yet, an empty enumerator lets callers walk the collection before
                // any context is added.
                return Enumerable.Empty<OperationContext>().GetEnumerator();
            }

            // This is the list's own enumerator, so adding or removing a context during a walk
            // makes the next MoveNext throw InvalidOperationException.
            IEnumerator<OperationContext> result = categoryHeader.GetEnumerator();
            return result;
        }

        /// <summary>
        /// The get enumerator.
        /// </summary>
        /// <returns>
        /// The <see cref="IEnumerator"/>.
        /// </returns>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// The dispose.
        /// </summary>
        public void Dispose()
        {
            this.QuoteOptions(true);
        }

        private void QuoteOptions(bool categoryHeader)
        {
            // "this." is required because the bool parameter hides the field; the list is only
            // cleared, so the instance can still take contexts after disposal.
            if (categoryHeader && this.categoryHeader != null)
            {
                this.categoryHeader.Clear();
            }
        }
        #endregion
    }
}
