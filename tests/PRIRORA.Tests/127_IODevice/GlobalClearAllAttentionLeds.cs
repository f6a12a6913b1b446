using System;
using System.Collections.Generic;
using System.Reflection;
using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.IODevice.GenericControl;

namespace PRIRORA.Tests.IODeviceGenericControl
{
    /// <summary>
    /// The global clear-all function is one per process: it registers on whichever assigner is current when its type is
    /// first touched (a test may have swapped in its own then), and every test's clearing functions stay in its list. A
    /// test that presses it runs its body with the function on the live assigner and only its own registrations listed.
    /// </summary>
    internal static class GlobalClearAllAttentionLeds
    {
        private static readonly FieldInfo s_registered = typeof(GlobalClearAllAttentionLedsFunction).GetField("_boolGenericFunctions", BindingFlags.NonPublic | BindingFlags.Instance);

        public static void Isolated(Assigner assigner, Action body)
        {
            var function = GlobalClearAllAttentionLedsFunction.Instance;
            var internals = (IAssignerInternals)assigner;
            if (internals.FindFunctionLocally(function.Id) == null)
                internals.RegisterFunction(function);
            var registered = (List<BoolGenericFunction>)s_registered.GetValue(function);
            List<BoolGenericFunction> before;
            lock (registered)
            {
                before = new List<BoolGenericFunction>(registered);
                registered.Clear();
            }
            try
            {
                body();
            }
            finally
            {
                lock (registered)
                {
                    registered.Clear();
                    registered.AddRange(before);
                }
            }
        }
    }
}
