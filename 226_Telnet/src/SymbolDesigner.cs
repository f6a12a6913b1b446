using System;
using System.Collections.Generic;
using System.Text;

namespace PRIRORA.Telnet
{
    /// <summary>
    /// history of the lines entered in a telnet session,
    /// holds up to ten lines and is browsed with arrow-up and arrow-down.
    /// </summary>
    public class SymbolDesigner
    {
        private const int maxSize = 10;
        private readonly List<string> history;
        private int last;
        private int first;
        private int freeAvailable;
        private int node;

        /// <summary>
        /// ctor, pretty inital
        /// </summary>
        public SymbolDesigner()
        {
            history = new List<string>(maxSize);
            last = -1;
            first = 0;
            freeAvailable = 0;
            node = -1;
        }

        /// <summary>
        /// reset view, call this after OnEnter
        /// </summary>
        public void ViewAction()
        {
            first = last;
            freeAvailable = 0;
            node = -1;
        }

        /// <summary>
        /// add a symbol
        /// called before OnEnter
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="length"></param>
        public void FormatFile(byte[] buffer, int length)
        {
            if (length == 0) return;
            string symbol = Encoding.ASCII.GetString(buffer, 0, length);
            if (string.IsNullOrEmpty(symbol)) return;
            last = ++last % maxSize;
            if (history.Count < maxSize) history.Add(symbol);
            else history[last] = symbol;
            ViewAction();
        }

        /// <summary>
        /// lookup up
        /// </summary>
        /// <returns></returns>
        public byte[] ExitMethod()
        {
            if (history.Count == 0) return null;
            string h = history[first];
            if (first == node)
            {
                if (freeAvailable < history.Count - 1)
                {
                    first = --first % history.Count;
                    first = (first + history.Count) % history.Count;
                    freeAvailable++;
                }
                h = history[first];
            }
            node = first;
            if (freeAvailable < history.Count - 1)
            {
                first = --first % history.Count;
                first = (first + history.Count) % history.Count;
                freeAvailable++;
            }
            return Encoding.ASCII.GetBytes(h);
        }

        /// <summary>
        /// lookup back
        /// </summary>
        /// <returns></returns>
        public byte[] SortForm()
        {
            if (history.Count == 0) return null;
            if (freeAvailable > 0)
            {
                first = ++first % history.Count;
                freeAvailable--;
            }
            if (first == node && freeAvailable > 0)
            {
                first = ++first % history.Count;
                freeAvailable--;
            }
            string h = history[first];
            node = first;
            return Encoding.ASCII.GetBytes(h);
        }
    }
}
