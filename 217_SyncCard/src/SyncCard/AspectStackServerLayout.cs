/*
 * Declares two classes that only hold named byte constants; each has an empty constructor and no
 * other behaviour.
 */
using PRIRORA.IODevice;

using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.MessageHeaders;
using PRIRORA.SolraLor.Parsers.Nvram;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;

namespace SyncCard
{
	public class AspectStackServerLayout
	{
		public const byte nextPropStore = 0x00;
		public const byte syncObjectCache = 0x01;
		public const byte activeManager = 0x02;
		public const byte wrapperDisposed = 0xFF;

		public AspectStackServerLayout()
		{

		}
	}

	public class PluginScopeServerLayout
	{
		public const byte nextPropStore = 0x00;
		public const byte syncObjectCache = 0x01;
		public const byte activeManager = 0x02;
		/// <summary>
		/// The first three values match the other class, but wrapperDisposed is 0x30 here rather
		/// than 0xFF, and the two constants after it continue upward as 0x31 and 0x32.
		/// </summary>
		public const byte wrapperDisposed = 0x30;
		public const byte firstName = 0x31;
		public const byte filterInitialized = 0x32;

		public PluginScopeServerLayout()
		{

		}
	}
}
