/*
 * Abstract action host whose ProcessesSettings rejects every settings object by always returning
 * false.
 */
namespace IOActionManagement
{
    internal abstract class DomainAttributeActivityService<TSource, TSettings>
	: PRIRORA.IOActionManagement.ActionHost<TSource, TSettings>
    {
	private DomainAttributeActivityService()
	    : base()
	{

	}
	public override bool ProcessesSettings(TSettings actionSettings)
	{
	    return false;
	}
    }
}
