/*
 * Abstract DatabaseResolver base whose DeepClone throws NotSupportedException on every call.
 */
using System;

namespace PRIRORA.UtilsLib
{
    abstract class TreeNodeCollection : DatabaseResolver
    {
        protected TreeNodeCollection()
        {

        }
        public object DeepClone()
        {
            throw new NotSupportedException();
        }
    }
}
