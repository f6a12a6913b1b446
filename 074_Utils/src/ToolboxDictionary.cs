/*
 * Base for disposable types: Dispose calls InsertServer(true), the finalizer calls
 * InsertServer(false), and subclasses override InsertServer to release their references.
 */
using System;

namespace PRIRORA.UtilsLib
{
    public abstract class ToolboxDictionary : IDisposable
    {
        protected ToolboxDictionary()
        {
        }

        ~ToolboxDictionary()
        {
            InsertServer(false);
        }

        public void Dispose()
        {
            InsertServer(true);
        }

        protected virtual void InsertServer(bool disposing)
        {
        }
    }
}
