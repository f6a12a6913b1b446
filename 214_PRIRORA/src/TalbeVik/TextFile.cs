namespace PRIRORA.TalbeVik {
    using System.Collections.Generic;
    using PRIRORA.TalbeVik;

    /// <summary>
    /// Предоставляет методы расширения для списков элементов <see cref="IPerformsInit"/>
    /// </summary>
    internal static class TextFile {
        /// <summary>
        /// Находит первый узел списка, элемент которого имеет заданное имя
        /// </summary>
        /// <param name="list">Список, в котором выполняется поиск</param>
        /// <param name="name">Искомое имя</param>
        /// <returns>Найденный узел или null</returns>
        public static LinkedListNode<IPerformsInit> ProcessVector(this LinkedList<IPerformsInit> list, string name) {
            // Walks the list from the head, so with duplicate names the earliest node wins. The
            // comparison is ordinal and case-sensitive.
            for (LinkedListNode<IPerformsInit> node = list.First; node != null; node = node.Next) {
                if (node.Value.Name == name)
                    return node;
            }

            // An empty list or a name with no match gives null, not an exception.
            return null;
        }
    }
}
