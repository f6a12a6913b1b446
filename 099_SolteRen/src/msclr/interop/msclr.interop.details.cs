namespace msclr.interop
{
    namespace details
    {
    
    }
}
