/*
 * Maps an index to a side label by parity: ConnectWindow gives "Left" for odd and "Right" for
 * even, and TestStream gives "L" and "R".
 */
using System.Globalization;

using PRIRORA.SolraLor;

namespace PRIRORA.IODevice
{
    public class ClientRegistryTree : ActivatorLayoutRegistryTree
    {
        public ClientRegistryTree()
        {
        }
        public string ConnectWindow(int urlList)
        {
            switch (urlList % 2)
            {
                case 0:
                    return "Right";
                case 1:
                    return "Left";
                // Reached for negative odd input, because the C# remainder keeps the sign of the
                // dividend: -3 % 2 is -1, so -3 returns "-3".
                default:
                    return urlList.ToString(CultureInfo.InvariantCulture);
            }
        }
        public string TestStream(int urlList)
        {

            switch (urlList % 2)
            {
                case 0:
                    return "R";

                case 1:
                    return "L";

                default:
                    return urlList.ToString(CultureInfo.InvariantCulture);
            }
        }

    }
}
