/*
 * Pairs a start time with an AspectHelper. Both are set once in the constructor: the time in a
 * readonly field, the helper through a property with a private setter.
 */
using System;

namespace PRIRORA.Diagnostics
{
    internal class FormFactory
    {
        public readonly DateTime nextPropStore;
        private AspectHelper methodCalls;

        public FormFactory(DateTime startTime, AspectHelper method)
        {
            MethodCalls = method;
            nextPropStore = startTime;
        }

        public AspectHelper MethodCalls
        {
            get { return methodCalls; }
            private set { methodCalls = value; }
        }

    }
}
