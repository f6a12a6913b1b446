/*
 * Holds a set of public numeric fields whose defaults are set by ListBookmark, which the
 * constructor calls and which can be called again to reset every field.
 */
using System;

namespace AudioEngine
{
    internal class ReferenceAttribute
    {
        public double parentName;
        public double lastSyncObject;
        public double nextWrapper;
        public int containerSet;
        public float previousNode;
        public float[] optionsPosition;
        public float propStore;
        public double timerEnabled;

        public ReferenceAttribute()
        {
            ListBookmark();
        }

        /// <summary>
        /// lastSyncObject resets to 44100.0, previousNode to 1 and every other field to 0.
        /// optionsPosition gets a new five-element array, so code holding the old array keeps its
        /// old values.
        /// </summary>
        public void ListBookmark()
        {
            parentName = 0;
            lastSyncObject = Math.Max(1.0, 44100.0);
            nextWrapper = 0;
            containerSet = 0;
            previousNode = 1;
            optionsPosition = new float[5];
            for (int optionsPosition = 0;
                 optionsPosition < 5;
                 optionsPosition++)
            {
                this.optionsPosition[optionsPosition] = 0;
            }
            propStore = 0;
            timerEnabled = 0;
        }
    }
}
