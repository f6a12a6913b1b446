namespace AssignerGroups
{
    interface VectorTable
    {
        void ReplaceControl();
    }
}
