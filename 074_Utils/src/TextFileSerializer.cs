namespace PRIRORA.UtilsLib {
    /// <summary>The interface for releasing the dictionary.</summary>
    public interface TextFileSerializer {
        /// <summary>Extracts the network.</summary>
        /// <returns>The result.</returns>
        bool ExtractNetwork();

        /// <summary>Disposes the template.</summary>
        void DisposeTemplate();
    }
}
