/*
 * Exposes a matrix's output count as an integer assigner function with one legend, "Out". An
 * incoming integer is passed to the matrix's LoadPage, which grows or shrinks its output channel
 * list. DisposeConfig sends the matrix's current count (RemoveDisk) to the displays. The
 * constructor calls it once so displays start with the current count, and Matrix calls it again
 * after each rebuild.
 */
namespace AudioServer
{
    using PRIRORA.AssignerLib;
    using System;
    using PRIRORA.AudioServer.CentreSectionLib;

    using PRIRORA.NetworkTypes;

    /// <summary>
    /// <para>Define an interface which the PRIRORA.AudioServer.CentreSectionLib.Matrix can present </para>
    /// <para>to the network for routing etc.</para>
    /// </summary>
    internal class MatrixOutputCountFunction : IntAssignerFunction
    {
        private static readonly string[] nextUri = new[] { "Out" };
        private readonly Matrix activeVariable;

        public MatrixOutputCountFunction(
            string nameToken,
            AssignerRegularity reasonCount,
            int syncObjectLength,
            int activeKeywords,
            Matrix activeNames,
            int colorEnabled,
            int reasonInstance)
            : base(nameToken, reasonCount, syncObjectLength, activeKeywords, DisplayAs.DisplayAsInt, null, colorEnabled, reasonInstance, InputValidity.InputValid, OutputValidity.OutputValid)
        {
            this.activeVariable = activeNames;
            this.AddLegends(MatrixOutputCountFunction.nextUri);

            this.DisposeConfig();
        }

        protected override void IntInput(IntValueEventArgs e)
        {
            // Displays are not refreshed here; LoadPage calls back into DisposeConfig only when
            // the requested count differs from the current one.
            this.activeVariable.LoadPage(e.IntValue);
        }

        public void DisposeConfig()
        {
            this.SendToDisplays(new IntValueEventArgs(this.activeVariable.RemoveDisk));
        }
    }
}
