/*
 * Declares an enum with two members: activeManager is 0 and wrapperSet is 1.
 */
namespace Project
{
	enum ToolbarOptionsConditionInfo
	{
		activeManager, wrapperSet
	}
}
