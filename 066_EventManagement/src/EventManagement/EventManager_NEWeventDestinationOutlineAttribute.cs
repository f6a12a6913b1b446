namespace EventManagement
{
}
