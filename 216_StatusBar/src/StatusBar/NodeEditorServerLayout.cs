using System.Collections.Generic;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace StatusBar
{
    /// <summary>
    ///     The editor for the server layout function.
    /// </summary>
    public class NodeEditorServerLayout
    {
        /// <summary>
        /// Static, so combiners from every editor instance stay referenced for the life of the
        /// application.
        /// </summary>
        private static readonly List<StatusBarCombiner> combiners =
            new List<StatusBarCombiner>();

        /// <summary>
        ///     Constructs a NodeEditorServerLayout object.
        /// </summary>
        /// <param name="functionId">The function id of the server layout Function.</param>
        /// <param name="commandIds">A list of the commands this editor accepts. No other commands may be issued.</param>
        public NodeEditorServerLayout(FunctionId functionId, params NetworkFunctionId[] commandIds)
        {
            // Shared by every combiner this editor creates, so all of its command ids forward to
            // the same function.
            var function = new IgnoringFunction(functionId);
            // An empty command id list assigns nothing and leaves the function unused.
            foreach (var commandId in commandIds)
            {
                // Assign StatusBar Combiner to this command id.
                var combiner = new StatusBarCombiner(function);
                combiners.Add(combiner);
                Assigner.TheAssigner.AssignById(combiner, commandId, commandId.Location);
            }
        }

        /// <summary>
        ///     This is the node editor of a message bar. It assigns all server layout functions
        ///     to the StatusBarCombiner functions.
        /// </summary>
        private class StatusBarCombiner : AssignerControl
        {
            private readonly IgnoringFunction function;
            /// <summary>
            /// Shared by all combiners, so each one gets a distinct id across every editor,
            /// starting at 1; the increment is not synchronised.
            /// </summary>
            private static int nextId = 1;

            public StatusBarCombiner(IgnoringFunction function)
                : base("Status Bar Combiner", AssignerRegularity.Irregular, nextId++, 0)
            {
                this.function = function;
            }

            public override void DisplayMessage(MsgEventArgs m)
            {
                // Forwards messages from the assigned command to the shared function.
                function.AllSendMessage(m);
            }

            public override void Display(ValueEventArgs e)
            {
            }

            /// <summary>
            /// Sending true on prepare is the signal that can make a status bar function flush its
            /// cached messages and stop caching.
            /// </summary>
            public override void Prepare(PrepareEventArgs e)
            {
                Send(BoolValueEventArgs.True);
            }
        }

        /// <summary>
        ///     The same class as an AssignableFunction, but with a regular input function.
        ///     This simply ignores all input commands.
        /// </summary>
        private class IgnoringFunction : AssignerFunction
        {
            public IgnoringFunction(FunctionId functionId)
                : base(functionId)
            {
            }

            /// <summary>
            /// Inputs are discarded on purpose; this function only carries messages out.
            /// </summary>
            protected override void Input(ValueEventArgs e)
            {
            }
        }
    }
}
