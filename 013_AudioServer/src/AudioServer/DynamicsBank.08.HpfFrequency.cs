namespace AudioServer
{
    using System;
    using PRIRORA.NetworkTypes;
    using PRIRORA.GenericFunctionLib;
    using PRIRORA.ModalDialogLib;
    using PRIRORA.DisplayUtils;

    /// <summary>
    /// Dynamics in switch.
    /// </summary>
    internal class LineList : PathLoader
    {
        private readonly AssistantStream rootUserData;

        /// <summary>
        /// The switch passes its legends "IN" and "Gate IN" to the base, together with
        /// OptionsHelper.reasonCount.
        /// </summary>
        public LineList(String nameToken, AssignerRegularity reasonCount, Int32 syncObjectLength, Int32 activeKeywords, Boolean activeNames, AssistantStream colorEnabled)
            : base(nameToken, reasonCount, syncObjectLength, activeKeywords, activeNames, colorEnabled, OptionsHelper.reasonCount, nextUri)
        {
            this.rootUserData = colorEnabled;
        }

        /// <summary>
        /// Legends for the switch. The first entry is the short form.
        /// </summary>
        private static readonly String[] nextUri = new[] { "IN", "Gate IN" };


        /// <summary>
        /// Handles sending a message or running any other code to update the hardware when the control's value is changed.
        /// </summary>
        protected override void UpdateHardware()
        {
            // Sends the switch state to the hardware through the shared section object.
            rootUserData.ListPackage();
        }
    }
}
