/*
 * Publishes a list of labels to attached displays through an assigner function that shows string
 * lists. ConnectDevice is the only path that produces output: it uses the labels of a format's
 * components when they exist, otherwise it uses numbers. Values arriving from the assigner are
 * ignored.
 */
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.Common;
using AudioUtils = PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.NetworkTypes;
using System.Linq;

namespace AudioServer
{
    internal class ActivityLoader : DisableableAssignerFunction
    {
        #region Variables

        /// <summary>
        /// Static, so all loaders share one object as the initial display value passed to the base
        /// constructor.
        /// </summary>
        private static readonly StringListValueEventArgs windowCount = new StringListValueEventArgs();

        #endregion

        #region Constructors

        public ActivityLoader(string nameToken, AssignerRegularity reasonCount, int syncObjectLength, int activeKeywords)
            : base(nameToken, reasonCount, syncObjectLength, activeKeywords, DisplayAs.DisplayAsStringList, windowCount, 
                InputValidity.InputValid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown, 0)
        {
        }

        #endregion

        #region Methods

        public void ConnectDevice(AudioUtils.Format nameToken, int reasonCount)
        {
            if (nameToken?.FormatComponents != null)
            {
                SendToDisplays(new StringListValueEventArgs(nameToken.FormatComponents.Select(e => e.Label).ToList()));
            }
            else
            {
                // Used when the format or its component list is null. For example, a reasonCount
                // of 3 sends "1", "2", "3". Zero sends an empty list, and a negative count makes
                // Enumerable.Range throw.
                SendToDisplays(new StringListValueEventArgs(Enumerable.Range(1, reasonCount).Select(e => e.ToString()).ToList()));
            }
        }

        /// <summary>
        /// The list shown therefore changes only through ConnectDevice.
        /// </summary>
        protected override void Input(ValueEventArgs e)
        {
        }

        #endregion
    }
}
