using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;

namespace PRIRORA.DualDomainRouting.Diagnostics
{

	/// <summary>
	/// <para>
	/// Extensibility point for defining source router diagnostic commands.
	/// </para>
	/// </summary>
	/// 
	/// <seealso cref="CmdFlags"/>
	/// 
	public interface ICommand
	{
		/// <summary>
		/// <para>
		/// Gets <see cref="CmdBase"/> contracting the command-line interpretation for a source router
		/// diagnostic command.
		/// </para>
		/// </summary>
		/// 
		/// <value>
		/// <para><see cref="CmdBase"/> contracting the command-line interpretation for a source router
		/// diagnostic command.</para>
		/// </value>
		/// 
		/// <seealso cref="CmdBase"/>
		/// <seealso cref="CmdFlags"/>
		/// 
		CmdBase Cmd { get; }
	}
}
