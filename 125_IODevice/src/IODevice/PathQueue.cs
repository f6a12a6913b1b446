/*
 * Abstract VectorResolver subclass with only a protected constructor. Reading its Services
 * property always throws NotSupportedException, so no host interface object comes from it.
 */
using System;
using PRIRORA.CmdInterp;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.SolraLor.Domains;
using PRIRORA.UtilsLib;

namespace PRIRORA.IODevice
{
   abstract class PathQueue : VectorResolver
    {
        #region Life Cycle
        protected PathQueue()
        {
        }
        #endregion

        #region Properties
        /// <summary>
        /// Get host interface object for contained device record(s)
        /// </summary>
        public ClientTypeAspectToken Services { get { throw new NotSupportedException(); } }

        #endregion
    }
}
