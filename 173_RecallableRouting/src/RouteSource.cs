/*
 * Holds a route source's Id, Name and Type, each settable after construction.
 */
namespace RecallableRouting
{
	public class RouteSource
	{
		public RouteSource( string id, string name, string type )
		{
			Id = id;
			Name = name;
			Type = type;
		}

		public string Id { get; set; }
		public string Name { get; set; }
		public string Type { get; set; }
	}
}
