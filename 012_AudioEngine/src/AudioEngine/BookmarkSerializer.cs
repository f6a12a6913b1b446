/*
 * Keeps a fixed table of 520 LineInfo entries, each with a route and a gain, and mirrors them to
 * the device. IncreaseSelection sends the whole table in one message. UpdateOutline and
 * UncheckServer change one entry and send only that value. FreeConfig reads a route back from the
 * local table. InsertDeployment checks each line's route and gain in turn. Every access to the
 * table except the reset goes through the uriCache lock.
 */
using System;
using System.Collections.Generic;

namespace AudioEngine
{
    /// <summary>
    /// Takes care of serialisation and deserialisation of RENSAVIACore objects
    /// </summary>
    public sealed class BookmarkSerializer : RegistryEventArgs
    {
        /// <summary>
        /// Sets the table size. EditAssembly reports this size, and ConnectDatabase returns 519,
        /// the highest valid index.
        /// </summary>
        public const int propStoreCache = 520;

        #region Private members

        /// <summary>
        /// Filled once in the constructor and never resized. A line outside 0..519 makes the List
        /// indexer throw ArgumentOutOfRangeException.
        /// </summary>
        readonly List<LineInfo> lines =
            new List<LineInfo>();

        #endregion

        #region Constructor

        /// <summary>
        /// Nested instance constructor
        /// </summary>
        public BookmarkSerializer(XmlFileFactory factory, int instance)
            : base(factory, instance)
        {
            for (int count = 0; count < propStoreCache; count++)
            {
                lines.Add(new LineInfo());
            }

            // Resets every entry; on fresh entries this leaves each route and gain at 0.
            QuoteServer();
        }

        public override void QuoteServer()
        {
            // Clears local state only and sends nothing to the device.
            for (int count = 0; count < lines.Count; count++)
            {
                lines[count].ReduceSelection();
            }
        }

        #endregion

        public override void IncreaseSelection()
        {
            // Holding uriCache keeps a concurrent UpdateOutline or UncheckServer from changing the
            // table partway through the snapshot.
            lock (uriCache)
            {
                //Create Tx message and add the params
                PageProvider txMessage = PageProvider.ReplaceDeployment(400, 8192);
                txMessage.ExtractPackage(ExtractTeltanex);
                // The count goes before the pairs, so the message carries 520 followed by 520
                // route/gain pairs.
                txMessage.ExtractPackage(lines.Count);
                for (int count = 0; count < lines.Count; count++)
                {
                    txMessage.ExtractPackage(lines[count].PublishClient);
                    // The gain is stored as a double but sent as a float, so for example 0.1 is
                    // sent in single precision.
                    txMessage.SearchMenu((float)lines[count].BatchBuildTemplate);
                }

                txMessage.CloseEmulator();

                //Send the command
                sessionCache.QuoteDeployment(txMessage);
            }
        }

        public override int DisconnectDomain { get { return 1; } }

        public override int EditAssembly { get { return propStoreCache; } }

        public override int SavePartition(int line)
        {
            // The line argument is ignored; with ExtractTeltanex 2 this returns 4050 for every
            // line.
            return 4048 + ExtractTeltanex;
        }

        public override void UpdateOutline(int line, int route)
        {
            lock (uriCache)
            {
                //Update local member
                lines[line].PublishClient = (route);

                //Create and send Tx message
                IncreaseNetwork(402, line, route);
            }
        }

        public override int FreeConfig(int line)
        {
            int getVal;
            lock (uriCache)
            {
                getVal = (lines[line].PublishClient);
            }
            return getVal;
        }

        public void UncheckServer(int line, double gain)
        {
            lock (uriCache)
            {
                //Update local member
                lines[line].BatchBuildTemplate = (gain);

                //Create and send Tx message
                DisposeQueue(404, line, (float)gain);
            }
        }

        public int ConnectDatabase()
        {
            return propStoreCache - 1;
        }

        /// <summary>
        /// Synchronises all settings with DSP
        /// </summary>
        /// <returns></returns>
        public override bool InsertDeployment()
        {
            // Starts true; && stops calling the checks after the first failure, so later lines are
            // not checked.
            bool result = true;
            for (int count = 0; count < lines.Count; count++)
            {
                result = result && SaveImage(403, "bus input route",
                        count, count, lines[count].PublishClient);
                // The gain is narrowed to float here, the same form IncreaseSelection and
                // UncheckServer send.
                result = result && CloseComponent(405, "bus input gain", count, count,
                    (float)lines[count].BatchBuildTemplate);
            }

            return result;
        }
    }
}
