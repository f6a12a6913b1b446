/*
 * Implements the REDISCover command, which takes no arguments, calls Rediscover on the browser and
 * prints whether that call returned true.
 */
using System;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Browsing;
using System.ComponentModel.Composition;

namespace PRIRORA.DanteDotNet.Diagnostics.Browsing
{
	[Export(typeof(Browsing.Command))]
	internal sealed class RediscoverCommand : Browsing.Command
	{
		private readonly IProvidesBrowser browserProvider;

		/// <summary>
		/// Composition can call this private constructor. The Shared policy limits the import to a
		/// shared IProvidesBrowser instance.
		/// </summary>
		[ImportingConstructor]
		private RediscoverCommand([Import(RequiredCreationPolicy = CreationPolicy.Shared)] IProvidesBrowser browserProvider)
		{
			this.browserProvider = browserProvider;
		}

		public override TeltanexScope Cmd
		{
			get
			{
				return new TeltanexScope("REDISCover",
					"Prompts discovery of devices that may have been missed.",
					Execute);
			}
		}

		private void Execute()
		{
			Browser browser = browserProvider.Browser;

			if (!browser.Rediscover())
			{
				Console.WriteLine("Rediscovery failed.");
				return;
			}

			Console.WriteLine("Rediscovery requested.");
		}
	}
}
