namespace PRIRORA.Diagnostics
{
    using System.Collections.Generic;
    using PRIRORA.UtilsLib;

    // ====================================================================================
    /// <summary>
    /// Skeleton of class for storing method call instances in.
    /// </summary>
    internal abstract class DatabaseService<T0, T1> : ConnectionDesigner
        where T0 : ICollection<T1>, new()
    {
        /// <summary>
        /// The actual store.
        /// </summary>
        protected readonly T0 generatorHeader = new T0();

        /// <summary>
        /// Initializes a new instance of the <see cref="DatabaseService{T0,T1}" /> class.
        /// </summary>
        protected DatabaseService()
        {
        }

        /// <summary>
        /// Frees the resources held by the store.
        /// </summary>
        public abstract void Free();

        /// <summary>
        /// Empties the store.
        /// </summary>
        public void Reset()
        {
            // Clear only empties the collection. Releasing other resources is left to each
            // subclass's Free.
            this.generatorHeader.Clear();
        }
    }
}
