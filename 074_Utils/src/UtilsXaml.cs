/*
 * Provides three abstract base classes whose interface members all throw NotSupportedException,
 * plus one sealed class that hands out increasing numbers. The abstract classes implement their
 * interfaces explicitly (except DeepClone), so those members are reachable only through an
 * interface reference. The sealed class keeps its counter behind a private lock object.
 */
namespace PRIRORA.UtilsLib {
    
    internal abstract class ViewOptionsBuilderType : PRIRORA.UtilsLib.FileRotate.IComposesSequencedFilePaths {
        
        protected ViewOptionsBuilderType() {
        }
        
        /// <summary>
        /// The getter throws as soon as the property is read, before any enumeration starts.
        /// </summary>
        System.Collections.Generic.IEnumerable<ulong> PRIRORA.UtilsLib.FileRotate.IComposesSequencedFilePaths.InitialSequenceNumbers {
            get {
                throw new System.NotSupportedException();
            }
        }
        
        string PRIRORA.UtilsLib.FileRotate.IComposesSequencedFilePaths.ComposeFilePath(ulong sequenceNumber) {
            throw new System.NotSupportedException();
        }
    }
    
    internal sealed class SymbolManagerBuilderType {
        
        private uint nextNumber = 1;
        
        private readonly object syncRoot = new object();
        
        public SymbolManagerBuilderType() {
        }
        
        /// <summary>
        /// Each read returns the current number and then advances it. The first read gives 1 and
        /// the next gives 2. The lock stops concurrent readers from receiving the same value.
        /// </summary>
        public uint SearchDevice {
            get {
                lock (this.syncRoot) {
                    return this.nextNumber++;
                }
            }
        }
    }
    
    internal abstract class DomainSetBuilderType<TService> : PRIRORA.UtilsLib.IAccessesService<TService> where TService : class {
        
        protected DomainSetBuilderType() {
        }
        
        /// <summary>
        /// Both overloads throw without invoking the supplied action or func.
        /// </summary>
        bool PRIRORA.UtilsLib.IAccessesService<TService>.AccessService(System.Action<TService> action) {
            throw new System.NotSupportedException();
        }
        
        TResult PRIRORA.UtilsLib.IAccessesService<TService>.AccessService<TResult>(System.Func<TService, TResult> func) {
            throw new System.NotSupportedException();
        }
    }

    internal abstract class ConfigListBuilderType : PRIRORA.UtilsLib.IDeepCloneable {
        
        protected ConfigListBuilderType() {
        }
        
        /// <summary>
        /// DeepClone is public rather than explicit, so a call on the class itself also throws.
        /// </summary>
        public object DeepClone() {
            throw new System.NotSupportedException();
        }
    }
}
