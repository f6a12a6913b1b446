/*
 * Holds the format and leg number assigned to one path and answers which format component that leg
 * is. Mutate changes both values together under one lock and raises nothing, while
 * NotifyFormatInfoChanged is the separate step that raises FormatComponentChangedEvent.
 */
using System;
using PRIRORA.AudioServer.Common.AudioUtils;

namespace PRIRORA.AudioServer.Common.SiblingFormattedPath
{
    public class SiblingFormattingInfo : IFormatComponentAware
    {
        #region Private Vars - - - - - - -

        private readonly object m_lockObject = new object();
        private Format m_format;
        private int m_legNumber;

        #endregion

        #region Constructors etc. - - - - -

        public SiblingFormattingInfo()
        {
        }

        #endregion

        #region Housekeeping functions - - - - - - -

        public event Action FormatComponentChangedEvent;

        private void FormatComponentChanged()
        {
            FormatComponentChangedEvent?.Invoke();
        }

        #endregion

        #region IFormatComponentAware - - - - - -

        public FormatComponent GetFormatComponent()
        {
            lock (m_lockObject)
            {
                // Returns null until a format is set; otherwise the leg number indexes the
                // format's components, e.g. leg 1 of a two-component format gives the second
                // component.
                return m_format?.FormatComponents[m_legNumber];
            }
        }

        public int GetLegNumber()
        {
            lock (m_lockObject)
            {
                return m_legNumber;
            }
        }

        #endregion

        #region Mutation & Callback - - - -

        internal void Mutate(Format format, int legNumber)
        {
            lock (m_lockObject)
            {
                m_format = format;
                m_legNumber = legNumber;
            }
        }

        internal void NotifyFormatInfoChanged(FormatChangeType formatChangeType)
        {
            FormatComponentChanged();
        }

        #endregion
    }
}
