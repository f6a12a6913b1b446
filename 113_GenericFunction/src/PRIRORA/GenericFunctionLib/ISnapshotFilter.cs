/*
 * Snapshot filter contract. It answers whether a regular, regularity and auto section may be
 * stored, recalled or inquired of, and whether a section is hidden. Store and recall flags are set
 * as nullable bools, per section or per regularity and section, and Reset is also provided. Two
 * events signal filter and display changes.
 */
using System;

using PRIRORA.NetworkTypes;

namespace PRIRORA.GenericFunctionLib
{
    public interface ISnapshotFilter
    {
        event Action FilterChanged;
        event Action DisplayChanged;

        bool Store(int regular, AssignerRegularity regularity, AutoSection autoSection);
        bool Recall(int regular, AssignerRegularity regularity, AutoSection autoSection);
        bool InquiredOf(AssignerRegularity regularity, AutoSection autoSection);

        bool SectionHidden(AutoSection autoSection);

        void SetSectionStore(AutoSection autoSection, bool? store);

        void SetSectionRecall(AutoSection autoSection, bool? recall);

        void SetRegularitySectionStore(AssignerRegularity regularity, AutoSection autoSection, bool? store);

        void SetRegularitySectionRecall(AssignerRegularity regularity, AutoSection autoSection, bool? recall);

        void Reset();
    }
}
