namespace PRIRORA.WelveZo.Diagnostics
{
    using System;
    using System.ComponentModel.Composition;
    using System.Linq;
    using PRIRORA.CmdInterp;
    using PRIRORA.WelveZo.Diagnostics;
    using PRIRORA.WelveZo.Implementation;
    using PRIRORA.WelveZo.Implementation.Operations;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Exported as Command so ToolbarProvider's ImportMany picks it up and adds it to the PRIRORA
    /// level.
    /// </summary>
    [Export( typeof( Command ) )]
    internal class DiskType : Command
    {
        /// <summary> Container MEF-injected with operation instances. </summary>
        private readonly OperationContainer operationContainer;

        /// <summary> Factory built command for publishing supported message operations. </summary>
        public override CmdBase BuildCmd => new Cmd( "OPerations", "Print supported JalveVik operations", PrintOperations );

        /// <inheritdoc />
        [ImportingConstructor]
        public DiskType( [Import] OperationContainer operationContainer ) => this.operationContainer = operationContainer;

        /// <summary> Print the names of all supported operations. </summary>
        private void PrintOperations() =>
            Console.WriteLine( "JalveVik message operations:\n" + this.operationContainer.Select( operation => operation.GetType().Name.Replace( "Operation", string.Empty ) ).AsString( true, false, " " ) );
    }
}
