/*
 * Holds optional begin and end actions that callers fire around a task; disposing drops both
 * references.
 */
using System;

namespace PRIRORA.DanteDotNet
{
    public class TaskCallbacks : IDisposable
    {
        private Action _BeginTaskCallback;
        private Action _EndTaskCallback;


        public TaskCallbacks()
        {
        }

        public Action BeginTaskCallback { get => _BeginTaskCallback; set => _BeginTaskCallback = value; }
        public Action EndTaskCallback { get => _EndTaskCallback; set => _EndTaskCallback = value; }

        public void CallBegin()
        {
            // An unset callback is skipped silently rather than throwing.
            BeginTaskCallback?.Invoke();
        }
        public void CallEnd()
        {
            EndTaskCallback?.Invoke();
        }

        public void Dispose()
        {
            Dispose(true);
        }
        void Dispose(Boolean disposing)
        {
            if (disposing)
            {
                // After disposal the delegates are released, and later CallBegin or CallEnd calls
                // do nothing.
                BeginTaskCallback = null;
                EndTaskCallback = null;
            }
        }
    }
}
