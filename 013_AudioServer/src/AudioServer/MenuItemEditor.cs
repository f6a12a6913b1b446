using System;
using PRIRORA.AudioEngineLib;

namespace AudioServer
{
    /// <summary>
    /// One-input, one-output block without DSP: its output is its input's source, at unity gain.
    /// Written from its callers (the output block DeploymentSite and MemorySerializer, which take
    /// it where no adjustable gain is wanted); a change of the input's source is told to the owner
    /// through the output callback it gives.
    /// </summary>
    internal class MenuItemEditor : ProcessBlock
    {
        private static readonly int blockNum;
        private readonly IconEventArgs parameters;
        /// <summary>
        /// The input starts routed to silence.
        /// </summary>
        private int inputRoute = FixedRoutes.SILENCE;

        public MenuItemEditor(IconEventArgs parameters) :
            base(WindowEventArgs.RebuildBookmark, blockNum)
        {
            this.parameters = parameters;
            // Marks the block in use until NavigateServer releases it.
            m_used = true;
        }

        public override void Init()
        {
        }

        public override int NumOutputs { get { return 1; } }

        public override int NumInputs { get { return 1; } }

        public override void ResendMessages(ISendsToConnections connectionsForResend)
        {
        }

        public override bool Check(Connection connection)
        {
            return true;
        }

        /// <summary>
        /// The output carries the input's source.
        /// </summary>
        public override int GetOutputSlot(int output)
        {
            lock (m_lock)
            {
                return inputRoute;
            }
        }

        /// <summary>
        /// Input must be 0. A new source changes the output, so the owner is told of output 0.
        /// </summary>
        public override void SetInputRoute(int input, int route)
        {
            if (input != 0) throw new ArgumentOutOfRangeException(nameof(input));

            bool changed;
            lock (m_lock)
            {
                changed = inputRoute != route;
                inputRoute = route;
            }

            if (changed && parameters.OutputChanged != null) parameters.OutputChanged(0);
        }

        public override int GetInputRoute(int input)
        {
            if (input != 0) throw new ArgumentOutOfRangeException(nameof(input));

            lock (m_lock)
            {
                return inputRoute;
            }
        }

        /// <summary>
        /// Marks the block unused, so it can be released.
        /// </summary>
        public void NavigateServer()
        {
            m_used = false;
        }

        public static MenuItemEditor ClearComponent(IconEventArgs parameters)
        {
            return new MenuItemEditor(parameters);
        }

        /// <summary>
        /// What the owner gives the block: the callback told of an output whose source changed.
        /// </summary>
        internal class IconEventArgs
        {
            public IconEventArgs(Action<int> outputChanged)
            {
                OutputChanged = outputChanged;
            }

            public Action<int> OutputChanged { get; }
        }
    }
}
