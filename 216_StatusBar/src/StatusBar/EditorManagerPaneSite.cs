/*
 * Builds one function for the given function id and, for each network function id given, an
 * assigner control bound to that id and location. Each control passes displayed messages on to
 * that shared function. Controls are kept in a static list that only grows, so every constructed
 * instance adds its controls to the same list. Values shown to a control are ignored, and a
 * prepare request is answered by sending true.
 */
namespace StatusBar
{
    #region Using Directives

    using System.Collections.Generic;

    using PRIRORA.AssignerLib;
    using PRIRORA.NetworkTypes;

    #endregion

    public class EditorManagerPaneSite
    {
        static readonly List<ToolboxHelperPaneSite> networkUInt16PaneSite = new List<ToolboxHelperPaneSite>();

        public EditorManagerPaneSite(FunctionId fid, params NetworkFunctionId[] ids)
        {
            var tableTemplatePaneSite = new TextFileConverterPaneSite(fid);

            foreach (NetworkFunctionId controlId in ids)
            {
                var networkBoolSwitch = new ToolboxHelperPaneSite(tableTemplatePaneSite);
                networkUInt16PaneSite.Add(networkBoolSwitch);
                Assigner.TheAssigner.AssignById(networkBoolSwitch, controlId, controlId.Location);
            }
        }

        class ToolboxHelperPaneSite : AssignerControl
        {
            /// <summary>
            /// Shared by all controls and incremented on each construction, so the first control
            /// gets instance id 1, the second 2, and so on.
            /// </summary>
            static int idInstance = 1;

            readonly TextFileConverterPaneSite textFileConverterPaneSite;

            public ToolboxHelperPaneSite(TextFileConverterPaneSite receiver)
                : base("Status Bar Combiner", AssignerRegularity.NoValue, idInstance++, 0)
            {
                textFileConverterPaneSite = receiver;
            }

            public override void DisplayMessage(MsgEventArgs m)
            {
                textFileConverterPaneSite.AllSendMessage(m);
            }

            public override void Display(ValueEventArgs u)
            {
                // can't display value
            }

            public override void Prepare(PrepareEventArgs u)
            {
                // Answers every prepare request with a true value, whatever the request holds.
                Send(BoolValueEventArgs.True);
            }
        }

        class TextFileConverterPaneSite : AssignerFunction
        {
            public TextFileConverterPaneSite(FunctionId fid)
                : base(fid, DisplayAs.Standard, null, InputValidity.NoValidationRequired, OutputValidity.NoValidationRequired, DisplayUnits.None)
            {
            }

            /// <summary>
            /// Input is ignored; this function only relays the messages it is given.
            /// </summary>
            protected override void Input(ValueEventArgs u)
            {
            }
        }
    }
}
