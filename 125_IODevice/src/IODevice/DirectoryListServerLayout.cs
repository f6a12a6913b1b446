/*
 * Declares two abstract base types, each adding one property whose getter always throws
 * NotSupportedException.
 */
using System;
using System.Collections.Generic;
using PRIRORA.UtilsLib;

namespace PRIRORA.IODevice
{
    internal abstract class DirectoryListServerLayout : OptionsAttributeServerLayout
    {
        protected DirectoryListServerLayout()
        {
        }

        /// <summary>
        /// Any read of this property on an instance of this type throws rather than returning an
        /// empty sequence.
        /// </summary>
        public IEnumerable<PluginTypeServerLayout> DeviceIOCollections
        {
            get
            {
                throw new NotSupportedException();
            }
        }
    }


    internal abstract class WindowDesignerServerLayout : StoreTableServerLayout
    {
        protected WindowDesignerServerLayout()
        {
        }

        /// <summary>
        /// Like DeviceIOCollections, this getter never returns a value.
        /// </summary>
        public OutlineFactoryServerLayout Services
        {
            get
            {
                throw new NotSupportedException();
            }
        }
    }
}
