/*
 * A read-only display of one mix pass's uid, name and creation time; input is marked invalid and
 * ignored. SendMixPass turns a null mix pass into a shared "no mix pass" value: a null uid, an
 * empty name and DateTime.MinValue, which is also the default.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.AudioServer.Automation.AssignerFunctions
{
    public class ReadonlyMixPassIdNameAndDateAssignerFunction : DisableableAssignerFunction
    {
        private static readonly MixPassIdNameAndDateValueEventArgs NoMixPassValue = new MixPassIdNameAndDateValueEventArgs(null, string.Empty, System.DateTime.MinValue);

        public ReadonlyMixPassIdNameAndDateAssignerFunction(string name, AssignerRegularity regularity, int regular, int index, string[] legends)
            : base(
                name, regularity, regular, index, DisplayAs.DisplayAsMixPassUidNameAndDate, NoMixPassValue,
                InputValidity.InputInvalid, OutputValidity.OutputValid)
        {
            AddLegends(legends);
        }

        /// <summary>
        /// Left empty because InputInvalid means no input is accepted for this function.
        /// </summary>
        protected override void Input(ValueEventArgs e) { }

        public void SendValue(int? mixPassUid, string mixPassName, System.DateTime mixPassCreationDateTime)
        {
            SendToDisplays(new MixPassIdNameAndDateValueEventArgs(mixPassUid, mixPassName, mixPassCreationDateTime));
        }

        /// <summary>
        /// Gives the same result as calling SendNoMixPassValue when mixPass is null, and as calling
        /// SendValue with its fields otherwise.
        /// </summary>
        internal void SendMixPass(global::AudioServer.MixPass mixPass)
        {
            if (mixPass == null)
            {
                SendNoMixPassValue();
            }
            else
            {
                SendValue(mixPass.Uid, mixPass.MixPassName, mixPass.CreationDateTime);
            }
        }

        public void SendNoMixPassValue()
        {
            SendToDisplays(NoMixPassValue);
        }
    }
}
