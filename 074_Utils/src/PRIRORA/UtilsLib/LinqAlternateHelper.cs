using System.Collections;
using System.Collections.Generic;

namespace PRIRORA.UtilsLib
{
    /// <summary>
    /// Every step-th item of a sequence, starting with the first (a step of 2 gives the alternate
    /// items).
    /// </summary>
    public class LinqAlternateHelper : IEnumerable<object>
    {
        private readonly IEnumerable<object> items;
        private readonly int step;

        public LinqAlternateHelper(IEnumerable<object> items, int step)
        {
            this.items = items;
            this.step = step;
        }

        public IEnumerator<object> GetEnumerator()
        {
            int index = 0;
            foreach (object item in items)
            {
                if (index % step == 0)
                {
                    yield return item;
                }
                index++;
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
