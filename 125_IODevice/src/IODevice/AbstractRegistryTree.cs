/*
 * Provides an extension that writes each element of a sequence to the console, plus two abstract
 * base classes. Each base class has a parameterless protected constructor and adds one property
 * that throws NotSupportedException whenever it is read.
 */
using System;
using SolraLorParameters = PRIRORA.SolraLor.Parameters;
using SolraLor = PRIRORA.SolraLor;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.IODevice {
    public static class GroupProviderRegistryTree {
        /// <summary>
        /// This extension method prints the list of items contained by the specified collection
        /// using Console.WriteLine.
        /// </summary>
        /// <param name="items"></param>
        public static void ConnectWindow(this System.Collections.Generic.IEnumerable<object> items) {
            foreach (object item in items) {
                // Each item gets its own line with a leading space. A null element prints the text
                // null, because the composite format would otherwise write an empty string for it.
                // An empty sequence prints nothing, and a null sequence throws when foreach asks
                // it for an enumerator.
                Console.WriteLine(" {0}", (item == null ? "null" : item));
            }
        }
    }

    #region ActivityStreamRegistryTree
    abstract class ActivityStreamRegistryTree : StubOptionsRegistryTree {
        #region Construction/Destruction
        protected ActivityStreamRegistryTree() : base()  { 
        }
        #endregion

        #region Properties
        /// <summary>
        /// The getter has no path other than throwing NotSupportedException, so every read fails.
        /// </summary>
        public System.Collections.Generic.IEnumerable<TemplateSerializerRegistryTree> DeviceIOCollections {
            get {
                throw new NotSupportedException();
            }
        }
        #endregion
    }
    #endregion

    #region MenuTypeRegistryTree
    abstract class MenuTypeRegistryTree : ResourceFactoryRegistryTree {
        #region Construction/Destruction
        protected MenuTypeRegistryTree() : base() { 
        }
        #endregion

        #region Properties
        public RegistrySerializerStubLoader Services {
            get { throw new NotSupportedException(); }
        }
        #endregion
    }
    #endregion
}
