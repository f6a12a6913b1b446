/*
 * Process-wide registry of centre sections keyed by regularity and regular, plus a queue of
 * handlers waiting for sections not yet constructed. CentreSection constructors call
 * RegisterCentreSection, which stores the section and passes it any queued handlers;
 * CallWhenCentreSectionFullyCreated either forwards to a known section or queues under the same
 * lock, so no handler is lost between the two. Path lookups resolve a path to a key by trying a
 * per-unit mapping from PathToUnitMapper, then a per-unit-type mapping, then the registered
 * default. Full lookups return only fully initialised sections; early-access lookups return the
 * section's wrapper.
 */
using System;
using System.Collections.Generic;
using PRIRORA.AudioServer.Common.PathLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.AudioServer.Common.CentreSectionLib
{
    public class CentreSectionStore : Singleton<CentreSectionStore>
    {
        /// <summary>
        /// Every constructed section, finished or not; lookups build fresh keys, so they depend on
        /// RegularAndRegularity comparing by value.
        /// </summary>
        private readonly Dictionary<RegularAndRegularity, CentreSection> m_regularAndRegularityCentreSectionCache =
            new Dictionary<RegularAndRegularity, CentreSection>();

        /// <summary>
        /// Handlers registered for a key before any section with that key exists; the entry is
        /// removed as soon as that section registers.
        /// </summary>
        private readonly Dictionary<RegularAndRegularity, List<EventHandler>> m_regularAndRegularityWaitingCache =
            new Dictionary<RegularAndRegularity, List<EventHandler>>();

        /// <summary>
        /// Null until RegisterDefaultCentreSectionRegularityRegular is called; used as the last
        /// fallback in path lookups.
        /// </summary>
        private RegularAndRegularity m_regularAndRegularityDefaultCentreSection;

        private readonly object m_rootLock = new object();

        public CentreSectionStore() {}

        public void RegisterCentreSection(CentreSection centreSection)
        {
            List<EventHandler> centreSectionCreatedCallbacks;

            bool tooMany = false;
            lock (m_rootLock)
            {
                RegularAndRegularity regularAndRegularity = new RegularAndRegularity(centreSection.Regularity,
                                                                               centreSection.Regular);
                // Only the first section for a key is kept; a later one is flagged and reported
                // after the lock is released.
                if (!m_regularAndRegularityCentreSectionCache.ContainsKey(regularAndRegularity))
                {
                    m_regularAndRegularityCentreSectionCache.Add(regularAndRegularity, centreSection);
                }
                else
                {
                    tooMany = true;
                }

                // The waiting list is taken out under the same lock that
                // CallWhenCentreSectionFullyCreated uses to queue, so a handler is either in this
                // list or will find the section in the cache.
                m_regularAndRegularityWaitingCache.TryGetValue(regularAndRegularity, out centreSectionCreatedCallbacks);
                if (centreSectionCreatedCallbacks != null)
                {
                    m_regularAndRegularityWaitingCache.Remove(regularAndRegularity);
                }
            }

            if (tooMany)
            {
                PriroraAssert.Fail("Attempt to create more than one CentreSection for given Regularity/Regular");
                return;
            }

            // Handlers are passed on outside the lock; if the section is not yet fully initialised
            // they are queued on it and run from its PerformPostPathInit, otherwise they run at
            // once.
            if (centreSectionCreatedCallbacks != null)
            {
                foreach (EventHandler callback in centreSectionCreatedCallbacks)
                {
                    centreSection.CallWhenFullyCreated(callback);
                }
            }
        }

        public void RegisterDefaultCentreSectionRegularityRegular(AssignerRegularity centreSectionRegularity, int centreSectionRegular)
        {
            // Overwrites any earlier default; it only records the key, so default lookups return
            // null until a section with this key registers and finishes initialising.
            m_regularAndRegularityDefaultCentreSection = new RegularAndRegularity(centreSectionRegularity, centreSectionRegular);
        }

        public CentreSection GetCentreSection(AssignerRegularity centreSectionRegularity, int centreSectionRegular)
        {
            return GetCentreSection(new RegularAndRegularity(centreSectionRegularity, centreSectionRegular));
        }

        public CentreSection GetCentreSection(RegularAndRegularity centreSectionRegularityRegular)
        {
            CentreSection centreSection = FindCentreSection(centreSectionRegularityRegular);
            // Returns null both when no section has this key and when the section exists but
            // PerformPostPathInit has not finished.
            return centreSection?.FullyInitialised == true ? centreSection : null;
        }

        public CentreSection.EarlyAccessWrapper GetCentreSectionEarlyAccess(AssignerRegularity centreSectionRegularity, int centreSectionRegular)
        {
            return GetCentreSectionEarlyAccess(new RegularAndRegularity(centreSectionRegularity, centreSectionRegular));
        }

        public CentreSection.EarlyAccessWrapper GetCentreSectionEarlyAccess(RegularAndRegularity centreSectionRegularityRegular)
        {
            // Null when the key is unknown or the section has not yet completed PerformEarlyInit.
            return FindCentreSection(centreSectionRegularityRegular)?.EarlyAccess;
        }

        // The pathRegularity/pathRegular is of a Path we are performing any sort of operation on... this gets the CentreSection that is a Parent of it
        public CentreSection GetCentreSectionForPath(AssignerRegularity pathRegularity, int pathRegular,
                                                     bool checkPerUnit = true, bool checkPerUnitType = true,
                                                     bool checkDefault = true)
        {
            // The key is chosen before any section is looked up, so if a per-unit mapping exists
            // but its section is not fully initialised the result is null rather than the
            // unit-type or default section.
            RegularAndRegularity regularityAndRegular = GetRegularityAndRegularForPath(pathRegularity, pathRegular, checkPerUnit,
                                                                                       checkPerUnitType, checkDefault);
            return regularityAndRegular != null
                ? GetCentreSection(regularityAndRegular)
                : null;
        }

        // The pathRegularity/pathRegular is of a Path we are performing any sort of operation on... this gets the CentreSection that is a Parent of it
        public CentreSection.EarlyAccessWrapper GetCentreSectionEarlyAccessForPath(AssignerRegularity pathRegularity, int pathRegular,
                                                                                    bool checkPerUnit = true, bool checkPerUnitType = true,
                                                                                    bool checkDefault = true)
        {
            RegularAndRegularity regularityAndRegular = GetRegularityAndRegularForPath(pathRegularity, pathRegular, checkPerUnit,
                                                                                       checkPerUnitType, checkDefault);
            return regularityAndRegular != null
                ? GetCentreSectionEarlyAccess(regularityAndRegular)
                : null;
        }

        public CentreSection GetDefaultCentreSection()
        {
            // Read once into a local so the null check and the lookup use the same value.
            RegularAndRegularity defaultCentreSectionRegularAndRegularity = m_regularAndRegularityDefaultCentreSection;
            return defaultCentreSectionRegularAndRegularity != null
                ? GetCentreSection(defaultCentreSectionRegularAndRegularity)
                : null;
        }

        public CentreSection.EarlyAccessWrapper GetDefaultCentreSectionEarlyAccess()
        {
            RegularAndRegularity defaultCentreSectionRegularAndRegularity = m_regularAndRegularityDefaultCentreSection;
            return defaultCentreSectionRegularAndRegularity != null
                ? GetCentreSectionEarlyAccess(defaultCentreSectionRegularAndRegularity)
                : null;
        }

        // The pathRegularity/pathRegular is of a Path we are performing any sort of operation on...
        // this gets any CentreSection that has an attribute of the given type that is a Parent of it
        public T GetAnyCentreSectionImplementingTypeForPath<T>(AssignerRegularity pathRegularity, int pathRegular) where T : class
        {
            // Unlike GetCentreSectionForPath, each level is tried on its own, so a level whose
            // section is absent, unfinished or of the wrong type falls through to the next.
            return FindFirstImplementing<T>(pathRegularity, pathRegular, GetCentreSectionForPath);
        }

        // The pathRegularity/pathRegular is of a Path we are performing any sort of operation on...
        // this gets any CentreSection that has an attribute of the given type that is a Parent of it
        public T GetAnyCentreSectionEarlyAccessImplementingTypeForPath<T>(AssignerRegularity pathRegularity, int pathRegular) where T : class
        {
            // Here T is tested against the early-access wrapper, not the section itself.
            return FindFirstImplementing<T>(pathRegularity, pathRegular, GetCentreSectionEarlyAccessForPath);
        }

        private CentreSection FindCentreSection(RegularAndRegularity centreSectionRegularAndRegularity)
        {
            CentreSection result;
            lock (m_rootLock)
            {
                m_regularAndRegularityCentreSectionCache.TryGetValue(centreSectionRegularAndRegularity, out result);
            }

            return result;
        }

        /// <summary>
        /// Tries each enabled source in order and stops at the first non-null key; with all flags
        /// set, a path with no unit mapping but a unit-type mapping yields the unit-type key, and a
        /// path with neither yields the default key, which may itself be null.
        /// </summary>
        private RegularAndRegularity GetRegularityAndRegularForPath(AssignerRegularity pathRegularity, int pathRegular, bool checkPerUnit,
                                                                    bool checkPerUnitType, bool checkDefault)
        {
            RegularAndRegularity perUnitCentreSectionRegularityAndRegular = null;
            if (checkPerUnit)
            {
                perUnitCentreSectionRegularityAndRegular = PathToUnitMapper.Instance
                    .GetUnitRegularityRegularForPath(pathRegularity, pathRegular);
            }

            if (perUnitCentreSectionRegularityAndRegular == null && checkPerUnitType)
            {
                perUnitCentreSectionRegularityAndRegular = PathToUnitMapper.Instance
                    .GetUnitTypeRegularityRegularForPath(pathRegularity, pathRegular);
            }

            if (perUnitCentreSectionRegularityAndRegular == null && checkDefault)
            {
                perUnitCentreSectionRegularityAndRegular = m_regularAndRegularityDefaultCentreSection;
            }

            return perUnitCentreSectionRegularityAndRegular;
        }

        private T FindFirstImplementing<T>(AssignerRegularity pathRegularity, int pathRegular, CentreSectionLookup lookup) where T : class
        {
            // Example: if the per-unit section exists but is not a T and the unit-type section is,
            // this cast gives null and the second lookup's result is returned.
            T centreSection = lookup(pathRegularity, pathRegular, true, false, false) as T;
            if (centreSection != null)
            {
                return centreSection;
            }
            T typeCentreSection = lookup(pathRegularity, pathRegular, false, true, false) as T;
            if (typeCentreSection != null)
            {
                return typeCentreSection;
            }

            T defaultCentreSection = lookup(pathRegularity, pathRegular, false, false, true) as T;
            if (defaultCentreSection != null)
            {
                return defaultCentreSection;
            }

            return null;
        }

        /// <summary>
        /// Returns object so both the section lookup and the early-access lookup fit, letting
        /// FindFirstImplementing cast either result to T.
        /// </summary>
        private delegate object CentreSectionLookup(AssignerRegularity pathRegularity, int pathRegular,
                                                    bool checkPerUnit,
                                                    bool checkPerUnitType, bool checkDefault);

        public void CallWhenCentreSectionFullyCreated(AssignerRegularity centreSectionRegularity, int centreSectionRegular, EventHandler theCallback)
        {
            RegularAndRegularity centreSectionRegularityRegular = new RegularAndRegularity(centreSectionRegularity, centreSectionRegular);
            // Fast path: a registered section deals with the handler itself, running it now or
            // queuing it until it is fully initialised.
            var centreSection = FindCentreSection(centreSectionRegularityRegular);
            if (centreSection != null)
            {
                centreSection.CallWhenFullyCreated(theCallback);
                return;
            }

            lock (m_rootLock)
            {
                // Looked up again under the lock because a section may have registered between the
                // first lookup and taking the lock; queuing without this check could leave the
                // handler in a list nobody drains.
                m_regularAndRegularityCentreSectionCache.TryGetValue(centreSectionRegularityRegular, out centreSection);
                if (centreSection == null)
                {
                    List<EventHandler> waitingCallbacks;
                    if (!m_regularAndRegularityWaitingCache.TryGetValue(centreSectionRegularityRegular, out waitingCallbacks))
                    {
                        waitingCallbacks = new List<EventHandler>();
                        m_regularAndRegularityWaitingCache.Add(centreSectionRegularityRegular, waitingCallbacks);
                    }
                    waitingCallbacks.Add(theCallback);
                }
            }

            // Non-null here only when the section registered during that gap; the handler is
            // passed on outside the lock.
            centreSection?.CallWhenFullyCreated(theCallback);
        }
    }
}
