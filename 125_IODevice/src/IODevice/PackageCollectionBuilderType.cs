/*
 * Abstract IEnvironment base whose Services getter throws NotSupportedException on every read; the
 * getter is not virtual, so subclasses inherit it unchanged.
 */
namespace PRIRORA.IODevice
{
    using PRIRORA.IODevice;
    using System;

    internal abstract class PackageCollectionBuilderType : IEnvironment
    {
        protected PackageCollectionBuilderType()
        {
        }

        public PRIRORA.UtilsLib.Container Services
        {
            get
            {
                throw new NotSupportedException();
            }
        }
    }
}
