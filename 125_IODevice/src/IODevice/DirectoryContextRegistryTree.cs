/*
 * Base for disposable types: Dispose calls the virtual InsertPane with true, which subclasses
 * override to release their resources.
 */
namespace PRIRORA.IODevice
{
    using System;
    
    public abstract class DirectoryContextRegistryTree : IDisposable
    {
        protected DirectoryContextRegistryTree()
        {
        }

        public void Dispose()
        {
            InsertPane(true);
        }

        protected virtual void InsertPane(bool disposing)
        {
        }
    }
}
