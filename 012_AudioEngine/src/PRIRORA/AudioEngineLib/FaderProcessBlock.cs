/*
 * Base for fader blocks: it adds an abstract Gain to MonoProcessBlock and passes all constructor
 * arguments straight through.
 */
namespace PRIRORA.AudioEngineLib
{
	public abstract class FaderProcessBlock : MonoProcessBlock
	{
		public abstract double Gain { get; set; }

		protected FaderProcessBlock(ISendsToConnections connections, int num, int setRouteMessageCode, int outputStartSlot)
            : base(connections, num, setRouteMessageCode, outputStartSlot)
		{
		}
	}
}
