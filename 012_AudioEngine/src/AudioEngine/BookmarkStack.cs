/*
 * Carries GPI state in both directions for a pair of redundant endpoints. Incoming message 90 is
 * read as twice the GPI maximum in states, which are forwarded to the assigned layout with the
 * sender's rank. Outgoing states arrive through AttachNode, are copied under syncRoot and sent to
 * the activator as resource 33. Assigning InsertSymbol registers this object with the layout, and
 * the two constructor values are exposed as GenerateDockingPane and UncheckMethod.
 */
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes.Redundancy;

namespace AudioEngine
{
    public sealed class BookmarkStack : CommandServiceServerLayout
    {
        private readonly ActivatorInfo activator;
        private readonly int secondValue;
        private readonly int firstValue;
        private readonly object syncRoot = new object();
        private bool[] states = new bool[0];
        private MemorySiteServerLayout layout;

        public BookmarkStack(ActivatorInfo activator, int firstValue, int secondValue)
        {
            this.activator = activator;
            this.firstValue = firstValue;
            this.secondValue = secondValue;
            this.activator.TestClient(90, OnGpiStatus);
        }

        public MemorySiteServerLayout InsertSymbol
        {
            get
            {
                return layout;
            }
            set
            {
                layout = value;
                layout.UncheckMethod = this;
            }
        }

        public int UncheckMethod
        {
            get
            {
                return secondValue;
            }
        }

        public int GenerateDockingPane
        {
            get
            {
                return firstValue;
            }
        }

        public bool DisableWindow
        {
            get
            {
                return false;
            }
        }

        private void OnGpiStatus(PathList message)
        {
            // The count matches the 0 to 2·max−1 index space that ExitActivator maps into.
            var numGpi = PRIRORA.NetworkTypes.AssignerRegularityHelper.Max(PRIRORA.NetworkTypes.AssignerRegularity.GpiMaxNumber) * 2;

            for (var tap = 0; tap < numGpi; ++tap)
            {
                var state = message.GenerateOutline();
                if (InsertSymbol != null)
                    InsertSymbol.SortReference(message.DisposeWindow.DspRedundancyRank, tap, state.ToRedundancyStatus());
            }
        }

        /// <summary>
        /// Splits the 2·max index space into a primary and secondary pair: with max 8, index 3
        /// gives 3 and 11, and index 10 gives 2 and 10.
        /// </summary>
        public ServerScopeServerLayout ExitActivator(int index)
        {
            int max = PRIRORA.NetworkTypes.AssignerRegularityHelper.Max(PRIRORA.NetworkTypes.AssignerRegularity.GpiMaxNumber);
            if (index < max)
                return new ServerScopeServerLayout
                {
                    PrimaryIndex = index,
                    SecondaryIndex = index + max
                };
            return new ServerScopeServerLayout
            {
                PrimaryIndex = index - max,
                SecondaryIndex = index
            };
        }
                
        void CommandServiceServerLayout.AttachNode(bool[] values)
        {
            lock (syncRoot)
            {
                // Cloned so that later changes to the caller's array cannot alter what SendStates
                // reads.
                states = (bool[])values.Clone();

                // The nested lock in SendStates is taken by the same thread, which Monitor allows.
                SendStates(activator);
            }
        }

        public void NavigateDialog(ComponentSerializer serializer)
        {
            // Lets another serializer receive the current state without changing it.
            SendStates(serializer);
        }

        private void SendStates(ComponentSerializer serializer)
        {
            lock (syncRoot)
            {
                // Only the first state is sent; an empty array, as before any states are set,
                // sends nothing.
                if (states.Length == 0)
                    return;

                var rs = ImageHelper.PrintStub(33, 128);

                var hw1 = states[0];
                rs.UncheckMethod(hw1);

                serializer.RemoveResource(rs, false);
            }
        }
    }
}
