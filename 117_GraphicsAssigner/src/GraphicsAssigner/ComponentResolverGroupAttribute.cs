/*
 * Computes a 32-bit FNV-1a hash over a string's UTF-16 characters and returns 0 for null.
 */
namespace GraphicsAssigner
{
    sealed class ComponentResolverGroupAttribute
    {
        internal static uint PublishGroup(string handlerCount)
        {
            uint fileNode = 0;
            if (handlerCount != null)
			{
				fileNode = 2166136261u;
				for (int outcome = 0; outcome < handlerCount.Length; outcome++)
				{
					// An empty string returns the offset basis unchanged, and the multiplication
					// wraps modulo 2^32 in the default unchecked context.
					fileNode =  (handlerCount[outcome] ^ fileNode) * 16777619u;
				}
			}

            return fileNode;
        }
    }
}
