/*
 * Builds display rows for the firmware version of the 023, 053 and 041 cards. Each Get method
 * picks a name, connector and reference index. CreateVersionData then compares the current version
 * with the catalogue's required version to choose the status text and whether an update may be
 * offered.
 */
using System;
using System.Globalization;

using PRIRORA.AudioEngineLib.IO;
using PRIRORA.NetworkTypes;
using PRIRORA.TalbeVik.IO;

namespace AudioEngine
{
    class FirmwareVersionDataBuilder : IBuildsFirmwareVersionData
    {
        #region IBuildsFirmwareVersionData Members

        public VersionData Get023VersionData(VersionedComponentInfo info, int cardNum)
        {
            string name = info.DeviceName + " 023 Card ";
            int indx = 1;
            int conn = info.Connector;
            // A local 023 card is named by its connector and then offsets it by 31, with index 1.
            // A remote one is named cardNum+1 and gets index 1+cardNum, for example cardNum 1
            // gives "Card 2" and index 2.
            if (info.IsLocal)
            {
                name += conn.ToString();
                conn += 31;
            }
            else
            {
                name += (cardNum + 1).ToString();
                indx += cardNum;
            }
            return CreateVersionData(name, VersionedComponent.Card023, info.CurrentVersion, info.IsLocal, conn,
              info.DaisyChainIndex, indx);
        }
        /// <summary>
        /// Always marked as not local. The index starts at 3, so cardNum 0 gives index 3 and
        /// cardNum 1 gives index 4.
        /// </summary>
        public VersionData Get053VersionData(VersionedComponentInfo info, int cardNum)
        {
            string name = info.DeviceName + " 053 Card " + (cardNum + 1);
            int indx = 3 + cardNum;
            return CreateVersionData(name, VersionedComponent.Card053, info.CurrentVersion, false, info.Connector,
              info.DaisyChainIndex, indx);
        }
        /// <summary>
        /// There is a single 041 card, so its name has no number and its reference index is 0.
        /// </summary>
        public VersionData Get041VersionData(VersionedComponentInfo info)
        {
            string name = info.DeviceName + " 041 Card";
            return CreateVersionData(name, VersionedComponent.Card041, info.CurrentVersion, false, info.Connector,
              info.DaisyChainIndex, 0);
        }

        #endregion

        /// <summary>
        /// Creates version data from supplied params. This method determines the strings for version
        /// and compares state.
        /// </summary>
        VersionData CreateVersionData(string name, VersionedComponent component, int currVersion, bool isLocal,
          int connector, int chainIndex, int refIndex)
        {
            string currVer, reqVer;
            currVer = String.Empty;
            reqVer = String.Empty;
            // The checks run in order: a required version of 0 means "Missing update file", a
            // current version of 0 means "No current version", and equal versions mean "Up to
            // date". Each of these returns an empty string for any version not yet known.
            int requiredVersion = RequiredVersionsCatalogue.GetRequiredVersion(component);
            if (requiredVersion == 0)
                return new VersionData(name, currVer, reqVer, "Error: Missing update file", false,
                  connector, chainIndex, refIndex);
            reqVer = requiredVersion.ToString(CultureInfo.InvariantCulture); // Convert to acutal string
            if (currVersion == 0)
                return new VersionData(name, currVer, reqVer, "Error: No current version", false,
                  connector, chainIndex, refIndex);

            currVer = currVersion.ToString(CultureInfo.InvariantCulture); // Convert to acutal string

            if (currVersion == requiredVersion)
                return new VersionData(name, currVer, reqVer, "Up to date", false,
                  connector, chainIndex, refIndex);

            // Only reached when both versions are nonzero and differ, for example current 10 and
            // required 12. This is the only result whose flag is true.
            return new VersionData(name, currVer, reqVer,
              "Press and hold button to start update (refer to install notes)", true,
              connector, chainIndex, refIndex);
        }
    }
}
