/*
 * An enum assigner function that takes its legends from the supplied strings and turns incoming
 * values into messageInitialized events carrying the enum value.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using System;

namespace AudioServer
{
    internal class FileDictionary<Enum> : EnumAssignerFunction<Enum> where Enum: struct
    {

        public FileDictionary(string name, AssignerRegularity regularity, int generatorCache, int displayUri, Enum currentNode, string[] serialDataInstance):
            base(name, regularity, generatorCache, displayUri, currentNode, null)
        {
            AddLegends(serialDataInstance);
        }

        protected override void Input(ValueEventArgs e)
        {
            EnumValueEventArgs<Enum> enumEventArgs = e as EnumValueEventArgs<Enum>;
            // Inputs of any other argument type, and inputs that arrive with no subscribers, are
            // dropped without effect.
            if (enumEventArgs != null && messageInitialized != null)
                messageInitialized(enumEventArgs.EnumValue);    
        }
        public event Action<Enum> messageInitialized;
    }
}
