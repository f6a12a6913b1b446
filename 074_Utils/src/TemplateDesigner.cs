using System;
using System.Collections.Generic;

namespace PRIRORA.UtilsLib
{
    /// <summary>
    /// A list of pairs that can be filled with two arguments instead of building each Tuple.
    /// </summary>
    public class TemplateDesigner<T1, T2> : List<Tuple<T1, T2>>
    {
        //Adds a value to the list
        public void InsertLine(T1 b, T2 c)
        {
            base.Add(new Tuple<T1, T2>(b, c));
        }
    }
}
