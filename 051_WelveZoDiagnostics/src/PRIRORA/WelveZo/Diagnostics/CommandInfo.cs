using System.ComponentModel.Composition;
using PRIRORA.WelveZo.Implementation.Messaging;

namespace PRIRORA.WelveZo.Diagnostics
{
	/// <summary>
	/// Base class for test commands.
	/// </summary>
	internal abstract class CommandInfo : DirectoryInvoker
	{
		/// <summary>
		/// The composer is shared across every test command, so all of them compose messages
		/// through one instance.
		/// </summary>
		[Import(RequiredCreationPolicy = CreationPolicy.Shared)]
		private IComposesMessages composer;

		/// <summary>
		/// Default constructor.
		/// </summary>
		protected CommandInfo()
		{}

		/// <summary>
		/// IComposesMessages instance.
		/// </summary>
		public IComposesMessages TestEmulator
        {
            // Stays null until MEF fills the import, so it is not usable inside a constructor.
            get { return composer; }
        }

    }
}
