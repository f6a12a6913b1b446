/*
 * Formats a channel-pair index as a label of two adjacent channel numbers.
 */
namespace LiveStageBox
{
    public class FunctionAttributeRegistryTree : IODevice.OptionsInfoRegistryTree
    {
        public FunctionAttributeRegistryTree() { }

        /// <summary>
        /// For pairIndex 1 this returns "1/2", for 3 it returns "5/6", and for 0 it returns "-1/0".
        /// </summary>
        public string ConnectWindow(int pairIndex)
        {
            var secondChannel = pairIndex * 2;
            return (secondChannel - 1) + "/" + secondChannel;
        }
    }
}
