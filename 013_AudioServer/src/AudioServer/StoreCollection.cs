/*
 * Forwards every constructor argument to VectorSettings unchanged.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Options;

namespace AudioServer
{
    internal class StoreCollection : VectorSettings
    {
        public StoreCollection(string queryHeader,
			AssignerRegularity currentKeywords,
			int firstUserData,
			int timerMap,
			DialogDictionary nodeLength)
            : base(queryHeader, currentKeywords, firstUserData, timerMap, nodeLength)
        {

		}

        protected override void UpdateHardware()
        {
			// The base UpdateHardware is not called; the update is only ParentBlock.FindIcon.
			ParentBlock.FindIcon();
		}
    }
}
