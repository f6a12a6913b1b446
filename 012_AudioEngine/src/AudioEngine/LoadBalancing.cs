/*
 * Holds one mutable static integer, Value; instances carry no state.
 */
using PRIRORA.AudioEngineLib;
using PRIRORA.UtilsLib;

namespace AudioEngine
{
    class LoadBalancing
    {
        public static int Value;

        public LoadBalancing()
        {
            
        }
    }
}
