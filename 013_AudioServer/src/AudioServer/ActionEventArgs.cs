/*
 * Publishes the list of available audio formats to displays through a display-only assigner
 * function, and publishes it again whenever the format set changes. The constructor subscribes
 * CheckComponent to Format.FormatsChanged and then calls it once. Displays therefore get the
 * current list straight away, and each later change resends the whole list.
 */
using System.Linq;
using PRIRORA.AudioServer.Common;
using PRIRORA.NetworkTypes;
using PRIRORA.GenericFunctionLib;
using PRIRORA.UtilsLib;
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.Common.AudioUtils;

namespace AudioServer
{
	class ActionEventArgs
	{
        #region Constructors & Destructors
		public ActionEventArgs(string name, AssignerRegularity regularity, int regular, int index)
        {
            // Must be assigned before the subscription and the first CheckComponent call, because
            // both send through it.
            m_getAudioFormats = new AssistantSettings(name, regularity, regular, index);

            Format.FormatsChanged += CheckComponent;
            CheckComponent();
        }

        #endregion //Constructors & Destructors

		public void CheckComponent()
		{
			// Select is lazy, so the ToList in the send takes a snapshot of the formats at that
			// moment.
			var arg = Format.GetAllFormats().Select(on => on.GetFormatInfo());
			m_getAudioFormats.SendToDisplays(new FormatInfoListValueEventArgs(arg.ToList()));
		}

        #region Controls - Functions

        private class AssistantSettings : AssignerFunction
        {
            public AssistantSettings(string name, AssignerRegularity regularity, int regular, int index) 
                : base(name, regularity, regular, index, DisplayAs.DisplayAsFormatInfoList, null,
                       InputValidity.InputInvalid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown, 
                       default(LedColourType), true)
            {
                AddLegends(m_legendNames);
            }

            protected override void Input(ValueEventArgs value)
            {
                // The base call marks input invalid, so incoming values are dropped and the
                // function only displays.
                return;
            }

            private static readonly string[] m_legendNames = new[] { "Fmts", "Formats" };
        }

		#endregion //Controls - Functions

        #region Fixed Contents

        private readonly AssistantSettings m_getAudioFormats;

        #endregion // Fixed Contents
	}
}
