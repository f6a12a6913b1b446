/*
 * Processing block in the input auto section with a black LED colour that, on construction,
 * creates three StraightThroughFunction path-event functions and keeps them in a dictionary keyed
 * by index.
 */
using System.Collections.Generic;
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.AudioServer.PathLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Enums;

namespace AudioServer
{
    internal class StoreTable : ProcessingBlock
    {
        public StoreTable(AssignerRegularity nameToken, int reasonCount) : base(nameToken, reasonCount, AutoSection.Input, LedColourType.Black, false, false)
        {
            // Indices run 1 to 3 inclusive, so the keys are 1, 2 and 3 with none at 0; each index
            // is used both as the key and as the vector index of its control and function ids.
            for (var i = 1; i <= 3; ++i)
            {
                var cid = new ControlId("PathEventFunctionControl", nameToken, reasonCount, i);
                var fid = new FunctionId("PathEvent", nameToken, reasonCount, i);
                pathEventFunctions.Add(i, new StraightThroughFunction(fid, cid, null, null, true));
            }
        }

        private readonly Dictionary<int, StraightThroughFunction> pathEventFunctions = new Dictionary<int, StraightThroughFunction>();
    }
}
