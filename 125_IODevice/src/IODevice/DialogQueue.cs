/*
 * Abstract producer of VectorDictionary arrays from an IoFamilyProfile. The finalizer calls the
 * overridable SaveStub with false and explicit IDisposable.Dispose calls it with true. SaveStub
 * does nothing by default.
 */
using System;
using PRIRORA.SolraLor;

namespace PRIRORA.IODevice
{
    public abstract class DialogQueue : IDisposable
    {
        public abstract VectorDictionary[] UncheckRegistry(IoFamilyProfile queryID);

        protected DialogQueue()
        {
        }

        ~DialogQueue()
        {
            SaveStub(false);
        }

        void IDisposable.Dispose()
        {
            SaveStub(true);
        }

        protected virtual void SaveStub(bool queryID)
        {
        }
    }
}
