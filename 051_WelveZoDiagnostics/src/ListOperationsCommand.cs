/*
 * Exported command that prints every operation held by OperationContainer.Instance, naming each
 * one by its type name with the word "Operation" removed.
 */
using System;
using System.Linq;
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.WelveZo.Diagnostics;
using PRIRORA.WelveZo.Implementation.Operations;
using PRIRORA.UtilsLib;

namespace PRIRORA.WelveZo.Diagnostics
{
	[Export(typeof(Command))]
	class ListOperationsCommand : Command
	{
	    public ListOperationsCommand()
	    {}

	    public override CmdBase BuildCmd => new Cmd ("OPerations", "Print supported JalveVik operations", ListOperations);

	    private void ListOperations()
        {
            // For a type named PingOperation the printed entry is Ping. Replace strips every
            // occurrence of "Operation" in the name, and AsString formats the resulting list.
            Console.WriteLine (
                "JalveVik message operations:\n" +
                OperationContainer.Instance.Select (operation => operation.GetType().Name.Replace("Operation", string.Empty)
                ).AsString ());
        }
    }
}
