namespace PRIRORA.Diagnostics
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using PRIRORA.CmdInterp;
    using PRIRORA.CmdInterp.TreeNodeTable;

    ///<summary>
    /// An asyncronous method finder. Create an expression tree from code provided from
    /// the text box element we are using for some text. Then get the expression to set
    /// the text tho the result.
    ///</summary>
    ///<typeparam name="T"></typeparam>
    public class PageFactory<T> : IDisposable
    {
        ///<summary>
        /// This class gets called when we want to set the text of our associated text box.
        ///</summary>
        ///<param name="input"></param>
        ///<returns></returns>
        [CLSCompliant(false)]
        public delegate IEnumerable<T> ToolbarSerializer(IEnumerable<T> input);

        ///<summary>
        /// A list of slots, i.e. calbacks.
        ///</summary>
        private readonly List<ToolbarSerializer> queue = new List<ToolbarSerializer>();

        ///<summary>
        /// The callback we are used to build the effective
        /// callback below. If no slots are registered we use this
        /// callback, else its not used.
        ///</summary>
        private ActionProvider<T> nextProvider;

        ///<summary>
        /// Initializes a new instance of the <see cref="PageFactory&lt;T&gt;"/> class.
        ///</summary>
        ///<param name="provider">The provider.</param>
        public PageFactory(ActionProvider<T> provider)
        {
            this.nextProvider = provider;
        }

        ///<summary>
        /// Gets the subscriber count.
        ///</summary>
        ///<value>The subscriber count.</value>
        public uint OrderStore
        {
            // The count of registered callbacks, not the length of any sequence.
            get { return (uint)this.queue.Count; }
        }

        ///<summary>
        /// Add a callback to iterate over a enumerable.
        ///</summary>
        ///<param name="callback">The callback.</param>
        public void SearchMenuItem(ToolbarSerializer callback)
        {
            // Callbacks run in the order they are added, and each one gets the output of the one
            // before it.
            this.queue.Add(callback);
        }

        ///<summary>
        /// raise the event.
        ///</summary>
        ///<returns></returns>
        public T[] HideActivity()
        {
            // With no callbacks the provider gets null instead of a function, so it can tell that
            // nothing is chained.
            if (this.queue.Count > 0)
            {
                return this.nextProvider(this.DetachPane);
            }
            else
            {
                return this.nextProvider(null);
            }
        }

        ///<summary>
        /// free resources.
        ///</summary>
        public void Dispose()
        {
            this.RegisterPath(true);
        }

        ///<summary>
        /// Releases unmanaged and - optionally - managed resources.
        ///</summary>
        ///<param name="disposing"></param>
        protected virtual void RegisterPath(bool disposing)
        {
            if (disposing)
            {
                this.queue.Clear();
                // After disposing, HideActivity would call a null delegate and throw a
                // NullReferenceException.
                this.nextProvider = null;
            }
        }

        ///<summary>
        /// Provides the combined linq expression tree that builds a combined function.
        ///</summary>
        ///<param name="input"></param>
        ///<returns></returns>
        [CLSCompliant(false)]
        private IEnumerable<T> DetachPane(IEnumerable<T> input)
        {
            // Folds the callbacks left to right. With callbacks A then B the result is
            // B(A(input)).
            return this.queue.Aggregate(input, (current, callback) => callback(current));
        }
    }
}
