/*
 * Builds, once in the static constructor, a read-only list of every DbSoundscapeMappingArea value
 * except None, in the order Enum.GetValues returns them.
 */
using System;
using System.Collections.Generic;
using PRIRORA.UtilsLib;

namespace PRIRORA.NetworkTypes.OSC
{
    public static class AllValidDbSoundscapeMappingArea
    {
        public static IReadOnlyList<DbSoundscapeMappingArea> MappingAreas { get; }

        static AllValidDbSoundscapeMappingArea()
        {
            var validMappingAreas = new List<DbSoundscapeMappingArea>();

            foreach (DbSoundscapeMappingArea mappingArea in Enum.GetValues(typeof(DbSoundscapeMappingArea)))
            {
                // None is skipped, so code that loops over MappingAreas only sees real areas.
                if (mappingArea != DbSoundscapeMappingArea.None)
                {
                    validMappingAreas.Add(mappingArea);
                }
            }

            MappingAreas = validMappingAreas;
        }
    }
}
