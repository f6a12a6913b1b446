namespace PRIRORA.GenericFunctionLib
{
    using System;

    /// <summary>
    /// Enum wrapper for values used by the file storage entity.
    /// </summary>
    public enum FileStorageFileId
    {
        /// <summary>
        /// Unknown file.
        /// </summary>
        Unknown = 0x00,


        /// <summary>
        /// Nucleus X file ( FX-1 ).
        /// </summary>
        NucleusX = 0x01,

        /// <summary>
        /// Plugin Controller files.
        /// </summary>
        PluginController = 0x02,

        /// <summary>
        /// PRIRORA 12 files.
        /// </summary>
        Prirora12 = 0x03,

        /// <summary>
        /// XUF1 files.
        /// </summary>
        Uf1 = 0x04,

        /// <summary>
        /// Midi CC mappings files.
        /// </summary>
        MidiCc = 0x05,

        /// <summary>
        /// PRIRORA 18 files.
        /// </summary>
        Prirora18 = 0x06
    }
}
