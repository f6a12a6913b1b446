/*
 * Multiplies the base output gain by an extra factor, handlerHandle, so every send and check uses
 * the product. Resetting sets the factor to 1.0, and setting CopySolution stores the factor and
 * resends under the lock.
 */
namespace AudioEngine
{
	public abstract class AssistantQueue : ServerEventArgs
	{
		public override void ConnectTeltanex()
		{
			handlerHandle = 1.0;
			base.ConnectTeltanex();
		}
		public double CopySolution
		{
			set
			{
				lock (nameHandle)
				{
					handlerHandle = value;
					GenerateTeltanex();
				}
			}
		}

		protected override double DisableContext()
		{
			// For example, a base gain of 0.5 and a factor of 2.0 give 1.0.
			return base.DisableContext() * handlerHandle;
		}

		protected AssistantQueue(ContextDictionary childHandler, int sessionPosition, int idInstance, int userDataAvailable, int containerInstance, int nameHandle, int firstVersion, int nameLength, int namesList, int firstOptions, int activeCancel, int idMap, string dataMap)
			: base(childHandler, sessionPosition, idInstance, userDataAvailable, containerInstance, nameHandle, firstVersion, nameLength, namesList, firstOptions, activeCancel, idMap, dataMap)
		{

		}

		private double handlerHandle;
	}
}
