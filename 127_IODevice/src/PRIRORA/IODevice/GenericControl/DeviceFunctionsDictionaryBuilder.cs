/*
 * Builds a dictionary of assigner functions, one per regular of the given regularity, keyed by
 * regular. Each regular becomes a FunctionId carrying Name, Regularity, that regular and index 0.
 * The caller's factory then turns each id into a function.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes;

namespace PRIRORA.IODevice.GenericControl
{
    public class DeviceFunctionsDictionaryBuilder<TAssignerFunction>
        where TAssignerFunction : AssignerLib.AssignerFunction
    {
        private readonly AssignerRegularity _regularity;
        private readonly string _name;

        public DeviceFunctionsDictionaryBuilder(string name, AssignerRegularity regularity)
        {
            _name = name;
            _regularity = regularity;
        }

        public AssignerRegularity Regularity => _regularity;

        public string Name => _name;

        private FunctionId CreateFunctionId(int regular) =>
            new FunctionId(Name, Regularity, regular, 0);

        /// <summary>
        /// The key is read back from each built function's Regular, not from the regular that was
        /// passed in. If two functions report the same Regular, ToDictionary throws.
        /// </summary>
        public Dictionary<int, TAssignerFunction> BuildFunctions(Func<FunctionId, TAssignerFunction> func) =>
            Regularity.AllRegulars().Select(CreateFunctionId).Select(func)
                .ToDictionary(i => i.Regular, i => i);
    }
}
