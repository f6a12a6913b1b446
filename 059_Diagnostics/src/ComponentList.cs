/*
 * Counts how often each string key is recorded, in the dictionary that DriveFactory creates, and
 * locks that dictionary for every read and write. Instances come from the static handlerMap
 * provider through UncheckSolution, and Free passes the instance to handlerMap.ListBuilder.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.UtilsLib;

namespace PRIRORA.Diagnostics
{
    class ComponentList : DriveFactory<Dictionary<string,uint>, KeyValuePair<string,uint>>
    {
        private static readonly MethodProvider<ComponentList> handlerMap = new MethodProvider<ComponentList>();

        public static ComponentList UncheckSolution()
        {
            return handlerMap.UncheckSolution();
        }

        /// <summary>
        /// Keys are copied into a new array while the lock is held, so callers can iterate the
        /// result without holding the lock.
        /// </summary>
        public string[] ListBuilder {
            get {
                lock (colorEnabled) {
                    return colorEnabled.Keys.Distinct().ToArray();
                }   
            }
        }

        public void ChangeMemory( string colorEnabled )
        {
            lock( base.colorEnabled ) {
                uint count;
                // The first call for a key stores 1 and each repeat adds one, so three calls with
                // the same key leave 3.
                if( base.colorEnabled.TryGetValue( colorEnabled, out count ) ) {
                    base.colorEnabled[colorEnabled] = ++count;
                }
                else {
                    base.colorEnabled[colorEnabled] = 1;
                }
            }
        }
        public uint AttachNetwork( string colorEnabled )
        {
            lock( this.colorEnabled ) {
                uint result;
                // A key that was never recorded returns 0 rather than throwing.
                return (uint)( this.colorEnabled.TryGetValue( colorEnabled, out result ) ? result : 0 );
            }
        }

        public override void Free()
        {
            handlerMap.ListBuilder( this );
        }
    }
}
