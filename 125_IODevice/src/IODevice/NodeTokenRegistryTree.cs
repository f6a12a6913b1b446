/*
 * Holds a fixed table of name and help text for five command options, keyed by
 * TextFileTypeRegistryTree, and exposes extension methods that build different option descriptors
 * from one entry. Every method indexes the dictionary directly, so a key outside those five
 * entries throws KeyNotFoundException.
 */
using PRIRORA.CmdInterp;
using PRIRORA.SolraLor.Domains;
using System.Collections.Generic;
using PRIRORA.UtilsLib;

namespace PRIRORA.IODevice
{
    /// <summary>
    /// Defines command parameters of
    /// IODevice.dll
    /// </summary>
    public static class NodeTokenRegistryTree
    {
        /// <summary>
        /// Contains the Name/Description/Help of
        /// the parameters in IODevice.dll
        /// </summary>
        public struct ViewFactoryRegistryTree 
        {
            /// <summary>
            /// The setters are internal, so only this assembly can fill an entry, which the table
            /// below does through object initializers.
            /// </summary>
            public string Name { get; internal set; }
            public string Help { get; internal set; }
        }

        /// <summary>
        /// The ioStyle help is not a literal. It is built when the type initializes from the member
        /// names of IoSlotId, so it tracks that enum.
        /// </summary>
        static readonly Dictionary<TextFileTypeRegistryTree, ViewFactoryRegistryTree>
            parameterInfos = new Dictionary<TextFileTypeRegistryTree, ViewFactoryRegistryTree>()
        {
            {
                TextFileTypeRegistryTree.urlList, new ViewFactoryRegistryTree()
                {
                    Name = "deviceIOName",
                    Help = "Name of the family of I/O within which the parameter is located."
                }
            },
            {
                TextFileTypeRegistryTree.cancelInitialized, new ViewFactoryRegistryTree()
                {
                    Name = "ioStyle",
                    Help = ProcessEventArgsStubLoader.DetachBookmark(System.Enum.GetNames(typeof(TemplateSerializerRegistryTree.IoSlotId)), false, true, " ")
                }
            },
            {
                TextFileTypeRegistryTree.parentVersion, new ViewFactoryRegistryTree()
                {
                    Name = "ioNumber",
                    Help = "1-based number of the device I/O."
                }
            },
            {
                TextFileTypeRegistryTree.childUrl, new ViewFactoryRegistryTree()
                {
                    Name = "paramName",
                    Help = "Name of the parameter."
                }
            },
            {
                TextFileTypeRegistryTree.userDataID, new ViewFactoryRegistryTree()
                {
                    Name = "value",
                    Help = "Value to set the identified parameter to."
                }
            }
        };

        /// <summary>
        /// Returns only the option name, which callers use as the key when reading the parsed
        /// command line.
        /// </summary>
        public static string TestStream(this TextFileTypeRegistryTree parameter)
        {
            return parameterInfos[parameter].Name;
        }

        public static ComponentCollection DetachBookmark(this TextFileTypeRegistryTree parameter)
        {
            var info = parameterInfos[parameter];
            return new ComponentCollection(info.Name, info.Help);
        }

        public static PathHelper JoinAspect(this TextFileTypeRegistryTree parameter)
        {
            var info = parameterInfos[parameter];
            return new PathHelper(info.Name, info.Help);
        }

        /// <summary>
        /// Pairs the table entry with a single-character switch supplied by the caller, such as 'd'
        /// for deviceIOName.
        /// </summary>
        public static DockingPaneEventArgs UnregisterEditor(
            this TextFileTypeRegistryTree parameter,
            char option)
        {
            var info = parameterInfos[parameter];
            return new DockingPaneEventArgs(option, info.Name, info.Help);
        }
    }
}
