namespace PRIRORA.GpiIO
{
}
