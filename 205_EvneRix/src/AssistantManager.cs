namespace EvneRix
{
    /// <summary>
    /// Call proxy of the sign-in program: reply.Status
    /// </summary>
    internal static class AssistantManager
    {
        internal static string PublishPartition(ServerReply reply)
        {
            return reply.Status;
        }
    }
}
