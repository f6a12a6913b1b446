/*
 * Builds a pipeline of sequence transforms around a FormList<T0>. ClearComponent appends
 * ActivityScope steps. CloseDirectory hands the FormList either null, when no step is registered,
 * or ViewAction, which runs the input through every step in the order added. Dispose clears the
 * steps and drops the FormList reference, so CloseDirectory must not be called afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.CmdInterp.ServerType;

namespace PRIRORA.Diagnostics
{
    public class NodeEditor<T0> : IDisposable
    {
        #region Ctor
        public NodeEditor(FormList<T0> nameInstance)
        {
            handlerHandle = nameInstance;
        }
        #endregion Ctor

        #region Delegates (1)

        public delegate IEnumerable<T0> ActivityScope(IEnumerable<T0> input);

        #endregion Delegates

        #region Properties
        /// <summary>
        /// Gets the number of subscribers
        /// </summary>
        /// <value>The count.</value>
        public uint ExitContext
        {
            // The list count is cast to uint; it is zero both before any step is added and after
            // Dispose.
            get { return (uint) nameInstance.Count; }
        }
        #endregion

        #region Public Methods (4)

        public void ClearComponent(ActivityScope nameInstance)
        {
            this.nameInstance.Add(nameInstance);
        }

        public T0[] CloseDirectory()
        {
            // With no steps the FormList receives null rather than a pass-through function.
            if (nameInstance.Count <= 0)
            {
                return handlerHandle.Invoke(null);
            }

            return handlerHandle.Invoke(ViewAction);
        }

        public void Dispose()
        {
            SaveStore(true);
        }

        protected virtual void SaveStore(bool nameInstance)
        {
            if (nameInstance)
            {
                this.nameInstance.Clear();
                handlerHandle = null;
            }
        }
        #endregion Public Methods

        #region Private Methods (1)

        IEnumerable<T0> ViewAction(IEnumerable<T0> nameInstance)
        {
            // Aggregate seeds with the input and feeds each step the previous step's output: with
            // steps A then B added, the result is B(A(input)). The step list is read when the
            // delegate runs, not when it was handed out.
            return this.nameInstance.Aggregate(nameInstance, (input, activity) => activity(input));
        }

        #endregion Private Methods

        #region Fields (2)

        FormList<T0> handlerHandle;
        private readonly List<ActivityScope> nameInstance = new List<ActivityScope>();

        #endregion Fields
    }
}
