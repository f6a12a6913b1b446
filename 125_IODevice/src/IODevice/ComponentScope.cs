/*
 * Attribute that carries one title string fixed at construction; AllowMultiple is true, so a
 * target can carry several titles.
 */
using System;

namespace PRIRORA.IODevice
{
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public class ComponentScope : Attribute
    {
        private readonly string m_title;

        public ComponentScope(string title)
        {
            m_title = title;
        }

        public string Title
        {
            get { return m_title; }
        }
    }
}
