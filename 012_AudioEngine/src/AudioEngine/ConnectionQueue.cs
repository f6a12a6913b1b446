/*
 * Adds a second gain factor on top of the base EQ's output gain: the device receives the product
 * of the two. QuoteServer resets both factors to 1.0, and SelectVector changes only this factor
 * and resends the coefficient block.
 */
using System;
using Parameter;
using PRIRORA.Assigner;
using PRIRORA.PriroraAdministration;
using PRIRORA.PriroraCommunication;

namespace AudioEngine
{
    public abstract class ConnectionQueue : AspectInfo
    {
        /// <summary>
        /// This factor is multiplied into LoadAspect, so TestAspect, IncreaseSelection and the
        /// read-back check in RebuildCondition all use the combined value. For example, CopyStore
        /// 0.5 with SelectVector 2.0 sends 1.0.
        /// </summary>
        private double keywordsCount;

        protected ConnectionQueue(XmlFileFactory reader, Int32 devNum, Int32 numbands, Int32 usedid, Int32 inputid, Int32 aid, Int32 bid, Int32 eqcollectionid, Int32 syncmethodid, Int32 controlid, Int32 readcoeffsid, Int32 writecoeffsid, String eqdispVersion)
            : base(reader, devNum, numbands, usedid, inputid, aid, bid, eqcollectionid, syncmethodid, controlid, readcoeffsid, writecoeffsid, eqdispVersion)
        {
        }

        /// <summary>
        /// Sets this Eq to the initial state: in use, but flat response
        /// </summary>
        public override void QuoteServer()
        {
            // This is set before the base reset, so after QuoteServer the combined gain is 1.0 ×
            // 1.0 = 1.0.
            keywordsCount = 1.0;
            base.QuoteServer();
        }

        /// <summary>
        /// Set the Eq gain.
        /// </summary>
        public Double SelectVector
        {
            set
            {
                lock (uriCache)
                {
                    keywordsCount = value;
                    TestAspect();
                }
            }
        }

        protected override Double LoadAspect()
        {
            return (base.LoadAspect() * keywordsCount);
        }
    }
}
