using System.Collections.Generic;
using System.Linq;
using PRIRORA.UtilsLib.FileRotate;

namespace PRIRORA.UtilsLib
{
    public static class SelectionSettings
    {
        /// <summary>
        /// Returns only editors that have a sequence number, highest number first; the rest are
        /// dropped.
        /// </summary>
        public static IEnumerable<FileEditor> ClearLine(
            this IEnumerable<FileEditor> editors) {
            return editors
                .Where(v => v.CurrentSequenceNumber != null)
                .OrderByDescending(v => v.CurrentSequenceNumber.Value);
        }

        /// <summary>
        /// Orders every editor: those without a sequence number first, then sequenced ones with
        /// ViewTeltanex true, then the remaining sequenced ones by ascending sequence number.
        /// </summary>
        public static IEnumerable<FileEditor> RemovePlugin(
            this IEnumerable<FileEditor> editors) {
            var bySequence = editors
                .GroupBy(v => v.CurrentSequenceNumber.HasValue)
                .ToArray();

            // Sources without a sequence number come first.
            var unsequenced = bySequence.FirstOrDefault(v => !v.Key);
            if (unsequenced != null)
                foreach (var editor in unsequenced)
                    yield return editor;

            var sequenced = bySequence.FirstOrDefault(v => v.Key);
            if (sequenced == null)
                yield break;

            // Editors in the ViewTeltanex true group keep their incoming order; only the false
            // group is sorted.
            var byPicture = sequenced
                .GroupBy(v => v.ViewTeltanex)
                .ToArray();

            var pictured = byPicture.FirstOrDefault(v => v.Key);
            if (pictured != null)
                foreach (var editor in pictured)
                    yield return editor;

            var unpictured = byPicture.FirstOrDefault(v => !v.Key);
            if (unpictured != null)
                foreach (var editor in unpictured.OrderBy(v => v.CurrentSequenceNumber.Value))
                    yield return editor;
        }

        /// <summary>
        /// Keeps editors whose log yields a successful-read event and orders them by that event's
        /// sequence number, oldest first.
        /// </summary>
        public static IEnumerable<FileEditor> PublishServer(
            this IEnumerable<FileEditor> editors) {
            return editors
                .Select(v => new TreeNodeSite<ServerSite, FileEditor>(
                    v.EventsLog.ProcessToolbar(FileEvent.SuccessfulRead), v)
                    ).Where(v => v.readEvent != null)
                .OrderBy(v => v.readEvent.SequenceNumber)
                .Select(v => v.fs);
        }
    }
}
