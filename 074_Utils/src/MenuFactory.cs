/*
 * Abstract DriveProvider subtype whose DeepClone always throws NotSupportedException.
 */
using System;
using System.Windows;
using PRIRORA.UtilsLib;

namespace PRIRORA.UtilsLib
{
    internal abstract class MenuFactory : DriveProvider
    {
        #region constructor
        protected MenuFactory()
        {
        }
        #endregion

        #region public methods
        /// <summary>
        /// Any caller that clones such objects, for example through ProcessOptions.DisposeMenu,
        /// fails here.
        /// </summary>
        public object DeepClone()
        {
            throw new System.NotSupportedException();
        }
        #endregion
    }
}
