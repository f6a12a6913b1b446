/*
 * Abstract ResourceHelper whose Services property always throws NotSupportedException, so any read
 * of it fails at run time.
 */
using System;
using PRIRORA.UtilsLib;

namespace PRIRORA.IODevice
{
    // ReSharper disable once InconsistentNaming
    #region Services

    abstract class EditorSerializer : ResourceHelper
    {
        protected EditorSerializer() { }

        public ResourceLayoutPaneSite Services { get { throw new NotSupportedException(); } }
    }

    #endregion
}
