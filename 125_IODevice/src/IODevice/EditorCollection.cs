/*
 * Abstract FileSet subclass with a protected constructor. Its HidePlugin getter always throws
 * NotSupportedException.
 */
using System.Collections.Generic;
using PRIRORA.SolraLor.Domains;
using PRIRORA.CmdInterp;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.SolraLor.Exceptions;
using System;
using PRIRORA.UtilsLib;

namespace PRIRORA.IODevice
{
    abstract class EditorCollection : FileSet
    {
        protected EditorCollection()
        { }

        public IEnumerable<StreamResolver> HidePlugin { get { throw new NotSupportedException(); } }
    }
}
