/*
 * A generic enum assigner function that republishes each input of its own enum type through an
 * event.
 */
using PRIRORA.AssignerLib;
using PRIRORA.AudioEngineLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    /// <typeparam name="TEnum"> The enum type to be used by the button. </typeparam>
    internal class DirectorySettings<TEnum> : EnumAssignerFunction<TEnum> where TEnum : struct
    {
        public DirectorySettings(string name, AssignerRegularity regularity, int index, int subIndex,
            TEnum initialValue, string[] legends)
            : base(name, regularity, index, subIndex, initialValue, null)
        {
            AddLegends(legends);
        }

        protected override void Input(ValueEventArgs e)
        {
            // Inputs that are not EnumValueEventArgs of TEnum, including those of other enum
            // types, are dropped.
            var enumArgs = e as EnumValueEventArgs<TEnum>;
            if (enumArgs != null)
            {
                // The local copy keeps the null check and the call on the same delegate if a
                // handler unsubscribes in between.
                System.Action<TEnum> handler = handlerDisposedAndcurrentKeywords;
                if (handler != null)
                {
                    handler(enumArgs.EnumValue);
                }
            }
        }

        public event System.Action<TEnum> handlerDisposedAndcurrentKeywords;
    }
}
