/*
 * Turns a format's component list into a read-only list of display labels and sends it out,
 * picking one label per component.
 */
using System.Linq;

using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    internal class ImageSettings : ReadonlyStringListAssignerFunction
    {
        /// <summary>
        /// Initialises a new instance of the <see cref="ImageSettings" /> class.
        /// </summary>
        public
            ImageSettings(
                string assignerName,
                AssignerRegularity visibility,
                int socket,
                int chSelect)
            : base(assignerName, visibility, socket, chSelect, null, null)
        {
        }

        public void ProcessVector(Format format)
        {
            // Components whose FullLabel is longer than three characters use Label instead, so a
            // FullLabel of "Left" (4) gives Label, while "Mid" (3) is kept. A null format or
            // component list yields null.
            var labels =
                format?.FormatComponents?.Select(
                    component =>
                        (component.FullLabel.Length > 3) ? component.Label : component.FullLabel).ToList();

            SendValue(labels);
        }
    }
}
