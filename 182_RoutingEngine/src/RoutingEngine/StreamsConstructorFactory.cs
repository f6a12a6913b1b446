/*
 * Chooses the StreamsConstructor subclass for a Path: internal paths get
 * ActivatorInvokerGroupAttribute and all other paths get ResourceDictionaryGroupAttribute. The
 * Result overload wraps that choice and returns the new constructor's State.
 */
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
	static class StreamsConstructorFactory
	{
        public static Result Create(IStreamingContext context, Path path, out StreamsConstructor constructor)
        {
            PriroraAssert.Assert(context != null);
            PriroraAssert.Assert(path != null);

            // The constructor is assigned through the out parameter even when its State is not Ok,
            // so callers always receive it.
            constructor = Create(context, path, null);

            if (constructor.State != Result.Ok)
                return constructor.State;

            return Result.Ok;
        }

		public static StreamsConstructor Create(IStreamingContext context, Path path, INominatesNodes[] nodeNominators = null)
		{
			PriroraAssert.Assert(context != null);
			PriroraAssert.Assert(path != null);

			if (path.IsInternal) {
				return new ActivatorInvokerGroupAttribute(context, path);
			} else {
				return new ResourceDictionaryGroupAttribute(context, path);
			}
		}
	}
}
