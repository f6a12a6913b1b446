/*
 * Contract for queued work items; the worker thread calls AttachConnection to run each one.
 */
namespace PRIRORA.AssignerGroups
{
  internal interface GroupInvoker
  {
    void AttachConnection();
  }
}
