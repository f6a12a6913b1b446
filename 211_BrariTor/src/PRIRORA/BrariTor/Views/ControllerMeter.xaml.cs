/*
 * Pairs a client connection command with the name shown for it in the UI and an aux index. All
 * three are set only by the constructors, because every setter is private.
 */
using PRIRORA.NetworkTypes;

namespace PRIRORA.BrariTor.Views
{
    public class ControllerCommandWrapper
    {
        private ClientConnectionCommand _cmd;
        private string _uiVisibleName;
        private int _auxIndex;

        public ControllerCommandWrapper(ClientConnectionCommand cmd, string name, int auxIndex)
        {
            ClientCommand = cmd;
            UIVisibleName = name;
            AuxIndex = auxIndex;
        }

        /// <summary>
        /// For when no custom name or aux index is given: the name falls back to the command's
        /// ToString text, and AuxIndex is set to -1.
        /// </summary>
        public ControllerCommandWrapper(ClientConnectionCommand cmd)
        {
            ClientCommand = cmd;
            UIVisibleName = cmd.ToString();
            AuxIndex = -1;
        }

        public ClientConnectionCommand ClientCommand
        {
            get => _cmd;
            private set => _cmd = value;
        }

        public string UIVisibleName
        {
            get => _uiVisibleName;
            private set => _uiVisibleName = value;
        }

        public int AuxIndex
        {
            get => _auxIndex;
            private set => _auxIndex = value;
        }
    }
}
