namespace AudioServer
{
}
