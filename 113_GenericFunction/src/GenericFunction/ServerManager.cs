namespace GenericFunction
{
    public interface ServerManager
    {
        PartitionStream LinkedPartner { get; set; }
    }
}
