using System.Collections.Generic;

/// <summary>
/// The members the game's modified copy of A* Pathfinding added to GraphNode: the map object
/// standing on the node and the map objects whose safety zone covers it. The A* stand-in
/// (stubs/Pathfinding) cannot name MapObject, so it keeps them untyped and they are read here.
/// </summary>
public static class GraphNodeGameMembers
{
	extension(Pathfinding.GraphNode node)
	{
		public MapObject mapObject
		{
			get { return node.mapObjectValue as MapObject; }
			set { node.mapObjectValue = value; }
		}

		public List<MapObject> SafetyZones
		{
			get { return node.safetyZonesValue as List<MapObject>; }
			set { node.safetyZonesValue = value; }
		}
	}
}
