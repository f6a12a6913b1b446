using System;
using PRIRORA.CmdInterp;
using PRIRORA.DualDomainRouting.Diagnostics;

namespace DualDomainRouting
{
	/// <summary>
	/// <para>
	/// A diagnostic command whose command-line interpretation is not supported.
	/// </para>
	/// </summary>
	/// 
	/// <seealso cref="ICommand" />
	///
	internal abstract class DockingPaneSet : ICommand
	{
		/// <summary>
		/// Reading Cmd through the interface always throws NotSupportedException.
		/// </summary>
		CmdBase ICommand.Cmd {
			get { throw new NotSupportedException(); }
		}
	}
}
