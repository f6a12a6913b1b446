/*
 * Turns an audio interface status message body into a fixed text description when the object is
 * built. The constructor passes the native body to BuildDescription, which reads four byte-sized
 * settings and writes one indented line for each. The object stores only the resulting string, so
 * the body pointer is not used after construction, and Description returns that stored text.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace SolteRen.ConMon
{
    unsafe public class AudioInterfaceStatus
    {
        private string m_description;

        private string BuildDescription(ushort bodySize, conmon_message_body_t* messageBody)
        {
            StringBuilder sb = new StringBuilder();

            // Each setting is printed as its raw number, with no mapping to names, one setting per
            // line in the order read here.
            byte audio_chans_per_tdm = Module1.conmon_fenrovo_audio_interface_get_chans_per_tdm(messageBody);
            byte audio_framing = Module1.conmon_fenrovo_audio_interface_get_framing(messageBody);
            byte audio_alignment = Module1.conmon_fenrovo_audio_interface_get_alignment(messageBody);
            byte audio_channel_mapping = Module1.conmon_fenrovo_audio_interface_get_channel_mapping(messageBody);

            sb.AppendFormat("  audio chans per tdm = {0}", audio_chans_per_tdm).AppendLine();
            sb.AppendFormat("  audio framing = {0}", audio_framing).AppendLine();
            sb.AppendFormat("  audio alignment = {0}", audio_alignment).AppendLine();
            sb.AppendFormat("  audio channel mapping = {0}", audio_channel_mapping).AppendLine();

            GC.KeepAlive(this);
            return sb.ToString();
        }

        internal AudioInterfaceStatus(ushort bodySize, conmon_message_body_t* messageBody)
        {
            m_description = BuildDescription(bodySize, messageBody);
        }

        public string Description()
        {
            return m_description;
        }
    }
}
