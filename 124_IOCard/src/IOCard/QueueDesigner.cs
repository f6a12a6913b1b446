/*
 * Interface extending ReferenceTree for a device that hosts IO cards. It gives the hosted cards as
 * an array, an index-based ushort lookup and a boolean check, and two methods that each build a
 * NodeResolver array for one card and a set of Io values. It also carries an event, an enable
 * setting, a clear-all attention setting and a boolean flag.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;
using PRIRORA.IODevice.Memory.RegistryFactory;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.RalneRen.SettingsViewer;
using Utils.Mje.Facility;
using SolraLor = PRIRORA.SolraLor;
using Io = PRIRORA.SolraLor.Domains.Io;

namespace PRIRORA.IOCard
{
    public interface QueueDesigner : ReferenceTree
    {
        /// <summary>
        /// Gets an array of IOCards hosted within this IODevice.
        /// </summary>
        FileType[] HostedIOCards
        {
            get;
        }

        ushort DeleteTemplate(int index);

        bool ExitSymbol(int index);

        NodeResolver[] GenerateDirectory(FileType card, IEnumerable<Io> ios);

        NodeResolver[] ListAction(FileType card, IEnumerable<Io> ios);

        /// <summary>
        /// Declared with plain EventHandler, so subscribers get no data beyond EventArgs.
        /// </summary>
        event EventHandler lastWindow; 

        IRealValueSetting EnableEmulator
        {
            get;
        }

        DriveSet AttentionClearAll
        {
            get;
        }

        bool JoinComponent
        {
            get;
        }
    }
}
