/*
 * Two-input, two-output process block that does no processing: every output slot reports
 * FixedRoutes.SILENCE, Check accepts every connection, and Init and ResendMessages do nothing. It
 * only records the route assigned to each input, guarded by the base m_lock, and keeps a used flag
 * that starts true and is cleared by EditVector. PluginSettings creates it through CleanTeltanex
 * and clears the flag before dropping it.
 */
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.AudioEngineLib;
using PRIRORA.NetworkTypes;
using PRIRORA.AudioServer.Common;

namespace AudioServer
{
    internal class PaneManager : ProcessBlock
    {
        private static readonly int logHandle;
        /// <summary>
        /// Both inputs start on SILENCE; an index other than 0 or 1 throws IndexOutOfRangeException
        /// in both the getter and the setter.
        /// </summary>
        private readonly int[] inputRoutes = Enumerable.Repeat(FixedRoutes.SILENCE, 2).ToArray();
        private readonly PluginSettings parent;

        public PaneManager(PluginSettings parent) :
            base(WindowEventArgs.RebuildBookmark, logHandle)
        {
            this.parent = parent;
            m_used = true;
        }

        public override void Init()
        {
        }

        //Properties
        public override int NumOutputs { get { return 2; } }

        public override int NumInputs { get { return 2; } }

        public override void ResendMessages(ISendsToConnections connectionsForResend)
        {
        }

        public override bool Check(Connection connection)
        {
            return true;
        }

        public override int GetOutputSlot(int output)
        {
            return FixedRoutes.SILENCE;
        }

        public override void SetInputRoute(int input, int route)
        {
            lock (m_lock)
            {
                inputRoutes[input] = route;
            }
        }

        public override int GetInputRoute(int input)
        {
            lock (m_lock)
            {
                return inputRoutes[input];
            }
        }

        public void EditVector()
        {
            m_used = false;
        }

        public static PaneManager CleanTeltanex(PluginSettings parent)
        {
            return new PaneManager(parent);
        }
    }
}
