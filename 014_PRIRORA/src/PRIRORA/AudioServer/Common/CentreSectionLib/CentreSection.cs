/*
 * Base for a centre section, keyed by a regularity and regular number, that goes through two init
 * stages started from outside. PerformEarlyInit runs EarlyInit and then publishes an
 * EarlyAccessWrapper. PerformPostPathInit runs PostPathInit, marks the section fully initialised
 * and fires any queued handlers. The constructor registers the instance with the
 * CentreSectionStore singleton, which hands out the wrapper once early init is done and the
 * section itself only once it is fully initialised.
 */
using System;
using PRIRORA.NetworkTypes;

namespace PRIRORA.AudioServer.Common.CentreSectionLib
{
    public class CentreSection
    {
        private event EventHandler m_fullyCreatedCallbacks;

        /// <summary>
        /// Limited handle given out before the section is fully initialised; derived wrappers reach
        /// the section through WrappedCentreSection.
        /// </summary>
        public class EarlyAccessWrapper
        {
            private readonly CentreSection m_instance;

            public EarlyAccessWrapper(CentreSection centreSection)
            {
                m_instance = centreSection;
            }

            protected CentreSection WrappedCentreSection
            {
                get { return m_instance; }
            }

            public void CallWhenCentreSectionFullyCreated(EventHandler theCallback)
            {
                WrappedCentreSection.CallWhenFullyCreated(theCallback);
            }
        }

        private EarlyAccessWrapper m_fullAccess;
        private readonly AssignerRegularity m_Regularity;
        private readonly int m_Regular;
        private bool m_isFullyInitialised;

        public CentreSection(AssignerRegularity regularity, int regular)
        {
            m_Regularity = regularity;
            m_Regular = regular;

            // Runs in the base constructor, so the store holds this instance before any derived
            // constructor body has run; GetCentreSection still returns null for it until
            // PerformPostPathInit completes.
            UtilsLib.Singleton<CentreSectionStore>.Instance.RegisterCentreSection(this);
        }

        public EarlyAccessWrapper EarlyAccess
        {
            get { return m_fullAccess; }
            protected set { m_fullAccess = value; }
        }

        public AssignerRegularity Regularity
        {
            get { return m_Regularity; }
        }

        public int Regular
        {
            get { return m_Regular; }
        }

        public bool FullyInitialised
        {
            get { return m_isFullyInitialised; }
            private set { m_isFullyInitialised = value; }
        }

        public void PerformEarlyInit()
        {
            UtilsLib.PriroraAssert.Assert(EarlyAccess == null,
                            "Attempt to call CentreSection.PerformEarlyInit on a CentreSection that's already performed early init");
            EarlyInit();
            // Set only after EarlyInit returns, so EarlyInit's own assert sees a null wrapper and
            // early-access lookups in the store return null while it runs.
            EarlyAccess = CreateEarlyAccessWrapper();
        }

        public void PerformPostPathInit()
        {
            UtilsLib.PriroraAssert.Assert(!FullyInitialised,
                            "Attempt to call CentreSection.PerformPostPathInit on a fully-initialised CentreSection");
            PostPathInit();
            // The flag is set before the handlers run, so a handler that looks the section up in
            // the store, or registers another handler, already sees it as finished.
            FullyInitialised = true;
            m_fullyCreatedCallbacks?.Invoke(this, EventArgs.Empty);
            // Cleared so the handlers are released and never run a second time.
            m_fullyCreatedCallbacks = null;
        }

        protected virtual EarlyAccessWrapper CreateEarlyAccessWrapper()
        {
            return new EarlyAccessWrapper(this);
        }

        protected virtual void EarlyInit()
        {
            UtilsLib.PriroraAssert.Assert(EarlyAccess == null,
                            "Attempt to call CentreSection.EarlyInit on a CentreSection that's already performed early init");
        }

        protected virtual void PostPathInit()
        {
            UtilsLib.PriroraAssert.Assert(!FullyInitialised,
                            "Attempt to call CentreSection.PostPostInit on a fully-initialised CentreSection");
        }

        public void CallWhenFullyCreated(EventHandler theCallback)
        {
            if (FullyInitialised)
            {
                // Already initialised: the callback runs at once on the caller's thread instead of
                // being queued.
                theCallback(this, EventArgs.Empty);
                return;
            }
            m_fullyCreatedCallbacks += theCallback;
        }
    }
}
