/*
 * Event data carrying a tag and its assignment data, both freely settable.
 */
using System;
using PRIRORA.ProjectLib;

namespace Project
{
  class TagAssignmentEventArgs : EventArgs
  {
    public string Tag { get; set; }
    public TagAssignmentData Data { get; set; }
    public TagAssignmentEventArgs()
    {
    }
  }
}
