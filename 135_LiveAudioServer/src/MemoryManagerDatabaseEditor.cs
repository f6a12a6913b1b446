/*
 * Keeps solo GPI dim links in step with broadcast solo mode. The constructor makes two links for
 * each SoloGpiDimLink index, and ExtractControl enables or disables all of them whenever a
 * broadcast solo mode change event arrives.
 */
using System;
using System.Collections.Generic;
using PRIRORA.NetworkTypes;
using PRIRORA.AudioServer.CentreSectionLib;
using PRIRORA.AudioServer.GPIOLogic;

namespace LiveAudioServer
{
    public class MemoryManagerDatabaseEditor
    {
        private readonly List<LocalGpioLinkGenericFuncion> m_links = new List<LocalGpioLinkGenericFuncion>();

        public MemoryManagerDatabaseEditor(bool enabled)
        {
            for (int i = AssignerRegularityHelper.Min(AssignerRegularity.SoloGpiDimLink);
                 i <= AssignerRegularityHelper.Max(AssignerRegularity.SoloGpiDimLink);
                 i++)
            {
                // Index i gets two links, one on GPI 2i and one on GPI 2i - 1; for example, i = 3
                // gives GPIs 6 and 5.
                m_links.Add(new EditorDesignerDatabaseEditor(i, enabled, (ushort)(i * 2)));
                m_links.Add(new MenuLoaderDatabaseEditor(i, enabled, (ushort)(i * 2 - 1)));
            }
        }

        public void ExtractControl(object sender, EventArgs eventArgs)
        {
            // Event args of any other type leave the links unchanged.
            var e = eventArgs as BroadcastSoloModeFunction.BroadcastSoloModeChangedEventArgs;
            if (e != null)
            {
                foreach (LocalGpioLinkGenericFuncion gpioLinkGenericFuncion in m_links)
                    gpioLinkGenericFuncion.Enable(e.InBroadcastSoloMode);
            }
        }
    }
}
