namespace GpiIO
{
}
