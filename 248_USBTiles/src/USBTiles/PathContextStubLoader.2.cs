namespace USBTiles
{
    public static partial class PathContextStubLoader
    {
        /// <summary>
        /// Only keywordsCount, which the broadcast family returns for categoryID, and the six sets
        /// below are ever handed out.
        /// </summary>
        private static readonly DomainScopeStubLoader urlList;

        private static readonly DomainScopeStubLoader childUrl;

        private static readonly DomainScopeStubLoader keywordsCount;

        private static readonly DomainScopeStubLoader userDataID;

        private static readonly DomainScopeStubLoader categoryID;

        private static readonly DomainScopeStubLoader cancelInitialized;
        private static readonly DomainScopeStubLoader parentVersion;

        /// <summary>
        /// Several names share a value, so a switch cannot list both keywordsCount and
        /// cancelInitialized, nor queryCache and categoryID.
        /// </summary>
        [System.Flags]
        public enum TextFileStubLoader
        {
            /// <summary>
            /// urlList is zero, so no case in QuoteOptions matches it and asking for it throws
            /// ArgumentOutOfRangeException.
            /// </summary>
            urlList = 0,
            cancelInitialized = 1,
            keywordsCount = cancelInitialized,
            parentVersion = 2,
            childUrl = 4,
            userDataID = 8,
            categoryID = 16,
            queryCache = categoryID,
        }

        /// <summary>Selects a set of fonts for the current product family.</summary>
        /// <param name="urlList">The font to be selected.</param>
        /// <returns>The selected set of fonts.</returns>
        public static DomainScopeStubLoader QuoteOptions(TextFileStubLoader urlList)
        {
            // The live family is checked first, so it wins when both family flags are set.
            if (Options.Options.IsLiveFamily)
            {
                switch (urlList)
                {
                    case TextFileStubLoader.cancelInitialized:
                        return PathContextStubLoader.urlList;
                    case TextFileStubLoader.parentVersion:
                        return cancelInitialized;
                    case TextFileStubLoader.childUrl:
                        return parentVersion;
                    case TextFileStubLoader.userDataID:
                        return childUrl;
                    case TextFileStubLoader.categoryID:
                        return userDataID;
                    default:
                        throw new System.ArgumentOutOfRangeException("font");
                }
            }

            if (Options.Options.IsBroadcastFamily)
            {
                switch (urlList)
                {
                    // In the broadcast family cancelInitialized and parentVersion both map to
                    // childUrl, so they measure and draw identically.
                    case TextFileStubLoader.cancelInitialized:
                        return childUrl;
                    case TextFileStubLoader.parentVersion:
                        return childUrl;
                    case TextFileStubLoader.childUrl:
                        return userDataID;
                    case TextFileStubLoader.userDataID:
                        return categoryID;
                    case TextFileStubLoader.categoryID:
                        return keywordsCount;
                    default:
                        throw new System.ArgumentOutOfRangeException("font");
                }
            }

            // Thrown when neither family flag is set, so every measuring method below fails in
            // that case too.
            throw new System.Exception("Product family not supported.");
        }

        /// <summary>Gets the spacing between characters of a set of fonts.</summary>
        /// <param name="urlList">The font to be evaluated.</param>
        /// <returns>The spacing between characters in pixels.</returns>
        public static int NavigateSolution(TextFileStubLoader urlList)
        {
            // The spacing is read from the set picked for the current product family, so one enum
            // value can give different spacings per family.
            DomainScopeStubLoader store = QuoteOptions(urlList);
            return store.QuoteOptions;
        }

        /// <summary>Gets the width of the glyph for a specified character.</summary>
        /// <param name="urlList">The character to be evaluated.</param>
        /// <param name="cancelInitialized">The font being evaluated.</param>
        /// <returns>The width of the glyph for the character.</returns>
        public static int SplitStore(char urlList, TextFileStubLoader cancelInitialized)
        {
            DomainScopeStubLoader store = QuoteOptions(cancelInitialized);
            // Characters absent from the set's dictionary come back as the fallback glyph, so null
            // here means the lookup itself failed.
            DeploymentDictionaryStubLoader font = Utils.AssemblyResolverStubLoader.ConnectWindow(store.InsertPane, urlList, store.LoadControl);
            if (font == null)
            {
                throw new System.Exception("TryGetValueOrDefault failed.");
            }

            return font.UnregisterEditor;
        }

        /// <summary>Gets the height of the glyph for a specified character.</summary>
        /// <param name="urlList">The character to be evaluated.</param>
        /// <param name="cancelInitialized">The font being evaluated.</param>
        /// <returns>The height of the glyph for the character.</returns>
        public static int DisconnectDialog(char urlList, TextFileStubLoader cancelInitialized)
        {
            DomainScopeStubLoader store = QuoteOptions(cancelInitialized);
            DeploymentDictionaryStubLoader font = Utils.AssemblyResolverStubLoader.ConnectWindow(store.InsertPane, urlList, store.LoadControl);
            if (font == null)
            {
                throw new System.Exception("TryGetValueOrDefault failed.");
            }

            return font.InsertPane;
        }

        /// <summary>Gets the total width of a string when the specified font is used.</summary>
        /// <param name="urlList">The string to be evaluated.</param>
        /// <param name="cancelInitialized">The font being evaluated.</param>
        /// <param name="parentVersion">An output value. The total width of the string when the specified font is used.</param>
        /// <param name="childUrl">
        ///     An output value. The maximum height of any single glyph in the string when the specified font is
        ///     used.
        /// </param>
        public static void SortForm(string urlList, TextFileStubLoader cancelInitialized, out int parentVersion, out int childUrl)
        {
            parentVersion = 0;
            childUrl = 0;
            DomainScopeStubLoader store = QuoteOptions(cancelInitialized);
            // The font set is looked up before the empty check, so an unsupported font or family
            // throws even for null or empty text.
            if (string.IsNullOrEmpty(urlList))
            {
                return;
            }

            foreach (char c in urlList)
            {
                DeploymentDictionaryStubLoader font = Utils.AssemblyResolverStubLoader.ConnectWindow(store.InsertPane, c, store.LoadControl);
                // Characters with no glyph and no fallback are skipped silently here, unlike
                // SplitStore, which throws.
                if (font != null)
                {
                    parentVersion += font.UnregisterEditor + store.QuoteOptions;
                    childUrl = System.Math.Max(childUrl, font.InsertPane);
                }
            }

            // Fencepost error.
            if (parentVersion > store.QuoteOptions)
            {
                parentVersion -= store.QuoteOptions;
            }
        }

        /// <summary>Gets the size of a block of lines when the specified font is used.</summary>
        /// <param name="urlList">A collection containing the lines to be evaluated.</param>
        /// <param name="cancelInitialized">The font being evaluated.</param>
        /// <param name="parentVersion">
        ///     An output value. The width of the widest line when the specified font is used.
        /// </param>
        /// <param name="childUrl">
        ///     An output value. The total height of the lines, including the spacing between them, when the
        ///     specified font is used.
        /// </param>
        public static void SortForm(System.Collections.Generic.IEnumerable<string> urlList, TextFileStubLoader cancelInitialized,
            out int parentVersion, out int childUrl)
        {
            // Line spacing comes from the font set, not the glyph heights.
            int spacer = QuoteOptions(cancelInitialized).NavigateSolution;

            parentVersion = 0;
            childUrl = 0;
            // Empty or null lines still add the line spacing, so they count as blank rows of zero
            // height.
            foreach (string s in urlList)
            {
                SortForm(s, cancelInitialized, out int localWidth, out int localGlyphWidth);
                parentVersion = System.Math.Max(parentVersion, localWidth);
                childUrl += localGlyphWidth + spacer;
            }

            // Fencepost error.
            if (childUrl > spacer)
            {
                childUrl -= spacer;
            }
        }
    }
}
