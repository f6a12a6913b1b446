/*
 * Registers three console commands under a parent command level. They list the LAN adapters known
 * to the Talberen utils, show the WMI data of the selected LAN adapter, and assign a LAN adapter
 * by index. The index taken by LanSET is a position in the same unique-identifier list that
 * LanLIST prints. For example, with two adapters listed as 0 and 1, "LanSET 1" assigns the second,
 * while "LanSET 2" prints "Bad argument!".
 */
using System;
using System.Collections.Generic;
using System.Linq;

using PRIRORA.CmdInterp;

namespace PRIRORA.NetworkUtils.Platform
{
    /// <summary>
    /// Class which sets up the LAN adapter console commands.
    /// </summary>
    public class TalberenLanDiagCmds
    {
        private readonly TalberenAdapterUtils m_utils;

        public TalberenLanDiagCmds(CmdLevel parent, TalberenAdapterUtils utils)
        {
            m_utils = utils;

            parent.AddCmd(new Cmd("LanLIST", "List available LAN adapters.", LanListCmd));
            parent.AddCmd(new Cmd("LanADAPTER", "Show WMI data for current selected adapter.", LanShowSelectedAdapterCmd));
            parent.AddCmd(new Cmd("LanSET", "Set the LAN adapter index to use on next boot.", LanSetCmd,
                new MandatoryArgument("index", "Index of adapter shown in LANLIST")));
        }

        #region Commands

        private void LanSetCmd(UserArgumentValues args)
        {
            const string indexArg = "index";
            
            // Short-circuiting means a non-integer argument, a negative index or an index at or
            // past the count is rejected before the list is indexed.
            if (args.GetInt32ValueForArgument(indexArg, out var index) && index >= 0 && index < m_utils.AvailableAdaptersUniqueIdentifiers.Count())
            {
                var uniqueId = m_utils.AvailableAdaptersUniqueIdentifiers[index];
                Console.WriteLine("Set adapter " + uniqueId);
                m_utils.AssignCurrentAdapter(NetAdapterId.Lan, uniqueId);
            }
            else
            {
                Console.WriteLine("Bad argument!");
            }
        }

        private void LanListCmd()
        {
            var count = m_utils.AvailableAdaptersConnectionName.Count();

            // Connection names and unique identifiers are read by the same index, so the two lists
            // are expected to be parallel and of equal length.
            for (var i = 0; i < count; i++)
            {
                Console.WriteLine("{0}: {1}", i, "Name: " + m_utils.AvailableAdaptersConnectionName[i] +
                    " / Unique id: " + m_utils.AvailableAdaptersUniqueIdentifiers[i]);
            }

            // The saved adapter is read only when at least one adapter is listed.
            if (count > 0)
            {
                Console.WriteLine();
                Console.WriteLine("Current saved adapter: {0}", "Name: " + m_utils.GetCurrentSavedAdapter(NetAdapterId.Lan).GetAdapterConnectionName() +
                    " / Unique id: " + m_utils.GetCurrentSavedAdapter(NetAdapterId.Lan).GetAdapterUniqueIdentifier());
            }
        }

        private void LanShowSelectedAdapterCmd()
        {
            // Goes through the NetworkAdapters singleton rather than m_utils; the null-conditional
            // prints nothing when no LAN config is available.
            NetworkAdapters.Instance.GetAdapterConfig(NetAdapterId.Lan)?.WriteWmiInfoToConsole();
        }
        #endregion
    }
}
