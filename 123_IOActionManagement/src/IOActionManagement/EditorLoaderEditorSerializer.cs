/*
 * Exposes one shared, lazily built serializer for the input event action type.
 */
using System;

namespace IOActionManagement
{
    sealed class EditorLoaderEditorSerializer : AspectEditorSerializer<PRIRORA.TalbeVik.InputActionLib.EventInputAction>
    {
        private EditorLoaderEditorSerializer() { }

        /// <summary>
        /// Lazy defaults to thread-safe creation, so the first QuoteResource read builds the single
        /// instance.
        /// </summary>
        static readonly Lazy<EditorLoaderEditorSerializer> instance = new Lazy<EditorLoaderEditorSerializer>(() => new EditorLoaderEditorSerializer());
        public static EditorLoaderEditorSerializer QuoteResource { get { return instance.Value; } }
    }
}
