/*
 * Adds Add(a, b), so pair lists can be built with initializers such as { { 1, "a" } }.
 */
using System;
using System.Collections.Generic;

namespace PRIRORA.UtilsLib
{
    public class TupleList<T1, T2> : List<Tuple<T1, T2>>
    {
        public void Add(T1 item, T2 item2)
        {
            Add(new Tuple<T1, T2>(item, item2));
        }
    }
}
