/*
 * Expands an IoFamilyProfile into a fixed grid of Io entries, each paired with a fixed number of
 * Component entries. UncheckRegistry numbers the Io entries from 1 to the first constructor count.
 * ToggleDevice wraps each Io with Components numbered from 1 to the third count. Both projections
 * go through small capture classes whose ReduceSelection method is the Select callback, and the
 * Signals value and the current session number go into every Io and Component created.
 */
using System;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using System.Linq;
using System.Globalization;

namespace PRIRORA.IODevice
{
    public sealed class ActivatorSet : DialogQueue
    {
        public const uint sessionCache = 1u;
        readonly ushort uriHandle;
        readonly Signals pathCache;
        readonly ushort uriCache;
        /// <summary>
        /// Starts at 1 and is read each time an Io or Component is built, so changing session only
        /// affects arrays produced after the change.
        /// </summary>
        uint previousHandler = 1u;

        public ActivatorSet(ushort queryID, Signals activeFont, ushort sessionCache)
        {
            uriHandle = queryID;
            pathCache = activeFont;
            uriCache = sessionCache;
        }

        public uint session
        {
            get { return previousHandler; }
            set { previousHandler = value; }
        }

        public override VectorDictionary[] UncheckRegistry(IoFamilyProfile queryID)
        {
            // Example: a first constructor count of 2 and a third of 3 give two VectorDictionary
            // entries for Io 1 and 2, each holding Components 1, 2 and 3. A count of zero yields
            // an empty array.
            return
                Enumerable.Range(1, uriHandle).Select(
                    new AssistantToken
                    {
                        activeFont = queryID,
                        queryID = this
                    }.ReduceSelection).Select(ToggleDevice).
                    ToArray();
        }

        Component[] ExtractTextFile(Io queryID)
        {
            return Enumerable.Range(1, uriCache).Select(
                new PaneSet
                {
                    activeFont = queryID,
                    queryID = this
                }.ReduceSelection).ToArray();
        }

        VectorDictionary ToggleDevice(Io queryID)
        {
            return new VectorDictionary(queryID, ExtractTextFile(queryID));
        }

        sealed class AssistantToken
        {
            public ActivatorSet queryID;
            public IoFamilyProfile activeFont;
            public Io ReduceSelection(int queryID)
            {
                // The int from Enumerable.Range is cast to ushort. The value can never exceed
                // ushort.MaxValue, because the range starts at 1 and its count is itself a ushort.
                return new Io(activeFont.Slot, (ushort) queryID, activeFont.IoStyle, this.queryID.pathCache, this.queryID.session);
            }
        }

        sealed class PaneSet
        {
            public ActivatorSet queryID;
            public Io activeFont;
            public Component ReduceSelection(int queryID)
            {
                // The Component name is the number formatted with the invariant culture, so 10
                // becomes "10" whatever the current locale is.
                return new Component(activeFont, (ushort) queryID, queryID.ToString(CultureInfo.InvariantCulture),
                                     this.queryID.pathCache, this.queryID.session);
            }
        }
    }
}
