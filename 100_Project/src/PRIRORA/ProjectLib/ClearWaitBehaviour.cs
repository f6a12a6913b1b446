/*
 * Two choices for a clear: wait for asynchronous tasks or not.
 */
namespace PRIRORA.ProjectLib
{
    public enum ClearWaitBehaviour
    {
        DontWaitForAsyncTasks,
        WaitForAsyncTasks,
    }
}
