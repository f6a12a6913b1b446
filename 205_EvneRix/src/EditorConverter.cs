namespace EvneRix
{
    /// <summary>
    /// Call proxy of the sign-in program: reply.Message
    /// </summary>
    internal static class EditorConverter
    {
        internal static string PublishPartition(ServerReply reply)
        {
            return reply.Message;
        }
    }
}
