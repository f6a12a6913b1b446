/*
 * Defines a one-input, one-output block whose base is given AutoSection.NotSet and
 * LedColourType.NotSet. DisposeMenu creates a MenuItemEditor through ClearComponent from
 * ExtractBuilder and keeps it in the shared messageList field. SaveFunction calls NavigateServer
 * on it when present and then clears the field. Both steps run under the cancelList lock.
 */
using NetworkTypes = PRIRORA.NetworkTypes;

namespace AudioServer
{
    internal class MemorySerializer : BitmapSettings
    {
        #region Constructors

        public MemorySerializer(NetworkTypes.AssignerRegularity nameToken, int reasonCount)
            : base(nameToken, reasonCount, NetworkTypes.AutoSection.NotSet, NetworkTypes.LedColourType.NotSet, false, false)
        {
        }

        #endregion

        /// <summary>
        /// Typed view of messageList; the as-cast yields null when the field holds another type.
        /// </summary>
        private MenuItemEditor ChangeConnection
        {
            get { return messageList as MenuItemEditor; }
            set { messageList = value; }
        }

        #region Properties

        public override int NumInputs
        {
            get { return 1; }
        }

        public override int NumOutputs
        {
            get { return 1; }
        }
        #endregion

        #region Block-Independent Methods
        protected override void DisposeMenu()
        {
            lock (cancelList)
            {
                ChangeConnection = MenuItemEditor.ClearComponent(new MenuItemEditor.IconEventArgs(ExtractBuilder));
            }
        }

        protected override void SaveFunction()
        {
            lock (cancelList)
            {
                if (ChangeConnection != null)
                {
                    ChangeConnection.NavigateServer();
                }

                // Cleared even when it was already null, so the field is always empty after
                // SaveFunction.
                ChangeConnection = null;
            }
        }

        #endregion

    }
}
