/*
 * Loads a binary world map of road and rail graphs, cities, pairwise city distances, borders and
 * country shapes into static fields, then answers route and distance queries over them. Load must
 * run first, since the queries and Serialize read the fields it fills, including the private city
 * count used to index the distance tables. The code treats a position index below nodes.Length as
 * a graph node and any higher index as a way midpoint. Route searches flood distances outward from
 * the destination with FillPathFindingMap, then FillPath walks from the start along the stored
 * predecessors. Only the per-graph closure lists, which those searches can skip, are serialized.
 */
using UnityEngine;
using System;
using System.Text;
using System.Collections.Generic;

using System.IO;

public static class Map {
    /// <summary>
    /// One transport network. LoadGraph fills ways, nodes, neighbours and positions; the closure
    /// lists are read by the searches only when a caller asks for closures.
    /// </summary>
    public class Graph
    {
        public  Way[]				ways;
        public  Node[]				nodes;
        /// <summary>
        /// Adjacency entries. Each node owns the inclusive slice
        /// firstNeighbourIndex..lastNeighbourIndex, and each entry carries the edge cost used by
        /// the search and the way that edge follows.
        /// </summary>
        public  Neighbour			[]neighbours;
        /// <summary>
        /// Indexed by node index for graph nodes and by midpoint index for way bends, so both kinds
        /// share one coordinate array.
        /// </summary>
        public  Vector2				[]positions;
        /// <summary>
        /// The search compares these entries against each way's midpoint index range, so one listed
        /// index blocks every way whose bends include it.
        /// </summary>
        public List<int> closedNodes = new List<int>();
        /// <summary>
        /// Way indices the search refuses to traverse, in either direction.
        /// </summary>
        public List<int> closedWays = new List<int>();
        public List<SlowSegment> slowSegments = new List<SlowSegment>();
        public System.Action onClosureAdd;
        public System.Action onClosureRemove;
        public System.Action<SlowSegment> onSlowSegmentAdd;
        public System.Action<SlowSegment> onSlowSegmentRemove;
        /// <summary>
        /// Passes only the two closure lists to the serializer, nodes before ways; slow segments
        /// and the callbacks are not included.
        /// </summary>
        public void Serialize(Serializer serializer) {
            serializer.SerializeList(ref closedNodes, delegate (ref int node) { serializer.Serialize(ref node); });
            serializer.SerializeList(ref closedWays, delegate (ref int way) { serializer.Serialize(ref way); });
        }
    }
    public struct SlowSegment {
        public SlowSegment(int nodeIndex0, int nodeIndex1, int wayIndex, int maxSpeed) {
            NodeIndex0 = nodeIndex0;
            NodeIndex1 = nodeIndex1;
            WayIndex = wayIndex;
            MaxSpeed = maxSpeed;
        }
        /// <summary>
        /// The four fields go to the serializer in this fixed order, which is their layout in the
        /// stream.
        /// </summary>
        public void Serialize(Serializer serializer) {
            serializer.Serialize(ref NodeIndex0);
            serializer.Serialize(ref NodeIndex1);
            serializer.Serialize(ref WayIndex);
            serializer.Serialize(ref MaxSpeed);
        }
        public int NodeIndex0;
        public int NodeIndex1;
        public int WayIndex;
        public int MaxSpeed;
    }
    /// <summary>
    /// Both bounds are inclusive in the loops that read them, so a node whose last index is below
    /// its first has no neighbours.
    /// </summary>
    public struct Node
	{
		public int				firstNeighbourIndex;
		public int				lastNeighbourIndex;
	}
	public struct Neighbour
    {
		public float			distance;
		public int				nodeIndex;
		public int				wayIndex;
	}
	/// <summary>
	/// Endpoints are graph node indices and the bends are the inclusive position range
	/// firstMidPointIndex..lastMidPointIndex, ordered from node0 towards node1; LoadGraph and
	/// FillPath both rely on that order. length is computed by LoadGraph, not read from the file.
	/// </summary>
	public struct Way
    {
		public int				node0Index;
		public int				node1Index;
		public int				firstMidPointIndex;
		public int				lastMidPointIndex;
		public float			length;
	}
	/// <summary>
	/// roadNodeIndex and railNodeIndex tie the city to a node in each graph; areaIndex is matched
	/// against country indices when Load averages country positions.
	/// </summary>
	public struct City
    {
		public Vector2			position;
		public int				roadNodeIndex;
		public int				railNodeIndex;
		public int				population;
		public bool				capital;
		public bool				coastal;
		public string			name;
		public int				areaIndex;

		/// <summary>
		/// Buckets population: up to 1,000,000 gives 0, up to 2,500,000 gives 1, above that 2. For
		/// example 1,500,000 passes the outer test, fails the inner one and returns 1.
		/// </summary>
		public int				size { get {
			if (population <= 2500000)
				if (population <= 1000000)	return 0;
				else						return 1;
			else							return 2;
		} }
    }
	/// <summary>
	/// Both outlines are stored exactly as read; position is not in the file but averaged from the
	/// country's cities during Load.
	/// </summary>
	public struct Country
    {
		public string			name;
		public Vector2			[]vertices;
		public int				[]indices;
		public Vector2			[]revVertices;
		public int				[]revIndices;
		public Vector2			position;
	}
	public struct BorderPart
    {
		public int				firstPointIndex;
		public int				lastPointIndex;
	}
	public static City			[]cities;
	public static Country		[]countries;
	public static Graph			roads;
	public static Graph			rails;

    /// <summary>
    /// Set by Load and read by CityDistance to turn a city pair into a flat index. Load reuses a
    /// local of the same name for later counts, but that never changes this field.
    /// </summary>
    private static int cityCount;
    /// <summary>
    /// Upper-triangle tables of n*(n-1)/2 floats with pairs ordered (0,1), (0,2) … (0,n-1), (1,2)
    /// …; read through CityDistance.
    /// </summary>
    public static float			[]cityRoadDistances;
	public static float			[]cityRailDistances;

	public static BorderPart	[]borderParts;
	public static Vector2		[]borderPoints;
    public static Vector2 offset;
    public static Vector4 boundingBox;
    /// <summary>
    /// Reads strictly in sequence, so the order of reads below is the file layout: header, road
    /// graph, rail graph, cities, the road and rail distance tables, border parts, border points,
    /// then countries. A stream that ends early throws from BinaryReader.
    /// </summary>
    public static void Load(string filename, float scale) {
        var file = File.Open(filename, FileMode.Open, FileAccess.Read);
        var br = new BinaryReader(file);
        // Rejects any file whose first 32-bit value is not the expected type tag; after it only
        // version 10 is accepted.
        if (br.ReadUInt32() != 0x504D4754)
            throw new IOException("Wrong file type");
        var version = br.ReadInt32();
        if (version != 10)
            throw new IOException("Unsupported version");

        offset = new Vector2() { x = br.ReadSingle(), y = br.ReadSingle() };
        if (version >= 9)
        {
            // Bounding box values are multiplied by scale, as city positions are, while offset,
            // graph positions, border points and country vertices are stored as read.
            boundingBox = new Vector4()
            {
                x = br.ReadSingle() * scale,
                y = br.ReadSingle() * scale,
                z = br.ReadSingle() * scale,
                w = br.ReadSingle() * scale
            };
        }
        else
        {
            boundingBox = new Vector4()
            {
                x = -100000,
                y = -100000,
                z = 100000,
                w = 100000
            };
        }
        // Roads are read before rails because the two graphs sit back to back in the stream.
        roads = new Graph();
        LoadGraph(roads, br, scale);
        rails = new Graph();
        LoadGraph(rails, br, scale);
        var cityCount = br.ReadInt32();
        // Stores the city count for CityDistance before the local is reused for other counts
        // below.
        Map.cityCount = cityCount;
        cities = new City[cityCount];
        for (var i = 0; i < cityCount; ++i)
        {
            cities[i].position.x = br.ReadSingle() * scale;
            cities[i].position.y = br.ReadSingle() * scale;
            cities[i].roadNodeIndex = br.ReadInt32();
            cities[i].railNodeIndex = br.ReadInt32();
            cities[i].population = br.ReadInt32();
            // Populations under 1000 are raised to 1000, so every city has at least that value.
            if (cities[i].population < 1000)
                cities[i].population = 1000;
            cities[i].capital = br.ReadBoolean();
            cities[i].coastal = br.ReadBoolean();
            cities[i].name = LoadString(br);
            cities[i].areaIndex = br.ReadInt32();
        }
        // One float per unordered city pair: with 4 cities each table holds 4*3/2 = 6 entries.
        var pairCount = cityCount * (cityCount - 1) / 2;
        cityRoadDistances = new float[pairCount];
        for (var i = 0; i < pairCount; ++i)
            cityRoadDistances[i] = br.ReadSingle();
        cityRailDistances = new float[pairCount];
        for (var i = 0; i < pairCount; ++i)
            cityRailDistances[i] = br.ReadSingle();
        // The local now counts border parts; Map.cityCount keeps the city count stored above.
        cityCount = br.ReadInt32();
        borderParts = new BorderPart[cityCount];
        for (var i = 0; i < cityCount; ++i)
        {
            borderParts[i].firstPointIndex = br.ReadInt32();
            borderParts[i].lastPointIndex = br.ReadInt32();
        }
        cityCount = br.ReadInt32();
        borderPoints = new Vector2[cityCount];
        for (var i = 0; i < cityCount; ++i)
        {
            borderPoints[i].x = br.ReadSingle();
            borderPoints[i].y = br.ReadSingle();
        }
        cityCount = br.ReadInt32();
        countries = new Country[cityCount];
        var indices = new List<int>();
        for (var i = 0; i < cityCount; ++i)
        {
            countries[i].name = LoadString(br);
            var vertexCount = br.ReadInt32();
            countries[i].vertices = new Vector2[vertexCount];
            for (var j = 0; j < vertexCount; ++j)
            {
                countries[i].vertices[j].x = br.ReadSingle();
                countries[i].vertices[j].y = br.ReadSingle();
            }
            indices.Clear();
            // The country position is the mean of the scaled positions of cities whose areaIndex
            // equals this country's index.
            var p = new Vector2(0f, 0f);
            var n = 0;
            for (var j = 0; j < cities.Length; ++j)
            {
                if (cities[j].areaIndex == i)
                {
                    p += cities[j].position;
                    n++;
                }
            }
            countries[i].position = p / n;

            // vertexCount is reused for the index count and then for the second outline's vertex
            // and index counts.
            vertexCount = br.ReadInt32();
            countries[i].indices = new int[vertexCount];
            for (var j = 0; j < vertexCount; ++j)
                countries[i].indices[j] = br.ReadInt32();

            vertexCount = br.ReadInt32();
            countries[i].revVertices = new Vector2[vertexCount];
            for (var j = 0; j < vertexCount; ++j)
            {
                countries[i].revVertices[j].x = br.ReadSingle();
                countries[i].revVertices[j].y = br.ReadSingle();
            }
            vertexCount = br.ReadInt32();
            countries[i].revIndices = new int[vertexCount];
            for (var j = 0; j < vertexCount; ++j)
                countries[i].revIndices[j] = br.ReadInt32();
        }
        file.Close();
    }
    /// <summary>
    /// Reads ways, nodes, neighbours and positions, each preceded by its count, then derives each
    /// way's length from positions.
    /// </summary>
    private static void LoadGraph(Graph graph, BinaryReader br, float scale) {
        var count = br.ReadInt32();
        var ways = graph.ways = new Way[count];
        for (uint i = 0; i < count; ++i)
        {
            ways[i].node0Index = br.ReadInt32();
            ways[i].node1Index = br.ReadInt32();
            ways[i].firstMidPointIndex = br.ReadInt32();
            ways[i].lastMidPointIndex = br.ReadInt32();
        }
        count = br.ReadInt32();
        var nodes = graph.nodes = new Node[count];
        for (int i = 0; i < count; ++i)
        {
            nodes[i].firstNeighbourIndex = br.ReadInt32();
            nodes[i].lastNeighbourIndex = br.ReadInt32();
        }
        count = br.ReadInt32();
        var neighbours = graph.neighbours = new Neighbour[count];
        for (uint i = 0; i < count; ++i)
        {
            neighbours[i].distance = br.ReadSingle();
            neighbours[i].nodeIndex = br.ReadInt32();
            neighbours[i].wayIndex = br.ReadInt32();
        }
        count = br.ReadInt32();
        var positions = graph.positions = new Vector2[count];
        for (uint i = 0; i < count; ++i)
        {
            positions[i].x = br.ReadSingle();
            positions[i].y = br.ReadSingle();
        }
        // Way length is the polyline from node0 through each midpoint in index order to node1. For
        // example node0 at (0,0), one midpoint at (3,4) and node1 at (3,10) give 5 + 6 = 11. A way
        // with no midpoints gets the straight endpoint distance.
        for (int i = 0; i < ways.Length; ++i)
        {
            var prev = positions[ways[i].node0Index];
            var length = 0f;
            for (int j = ways[i].firstMidPointIndex; j <= ways[i].lastMidPointIndex; ++j)
            {
                var p = positions[j];
                length += (p - prev).magnitude;
                prev = p;
            }
            var last = positions[ways[i].node1Index];
            length += (last - prev).magnitude;
            ways[i].length = length;
        }
    }
    /// <summary>
    /// Strings are a 32-bit byte count followed by that many UTF-8 bytes; the count is bytes, not
    /// characters.
    /// </summary>
    static string LoadString(BinaryReader br)
    {
        int count = br.ReadInt32();
        byte[] bytes = br.ReadBytes(count);
        char[] chars = UTF8Encoding.UTF8.GetChars(bytes);
        return new string(chars);
    }
    /// <summary>
    /// Maps each city to its node in the chosen graph and searches that graph, honouring its
    /// closure lists only when closures is true. Air travel skips the graphs and builds a route
    /// between city positions. Any other travel type returns null, as does an unreachable
    /// destination.
    /// </summary>
    public static Route FindPathCity(TravelType travelType, int srcCity, int dstCity, bool closures) {
        switch (travelType)
        {
            case TravelType.Road:
                if (closures)
                    return FindPath(roads, roads.closedNodes, roads.closedWays, cities[srcCity].roadNodeIndex, cities[dstCity].roadNodeIndex);
                else
                    return FindPath(roads, null, null, cities[srcCity].roadNodeIndex, cities[dstCity].roadNodeIndex);
            case TravelType.Rail:
                if (closures)
                    return FindPath(rails, rails.closedNodes, rails.closedWays, cities[srcCity].railNodeIndex, cities[dstCity].railNodeIndex);
                else
                    return FindPath(rails, null, null, cities[srcCity].railNodeIndex, cities[dstCity].railNodeIndex);
            case TravelType.Air:
                return Route.CreateAirRoute(cities[srcCity].position, cities[dstCity].position);
        }
        return null;
    }
    /// <summary>
    /// Node-level road search; srcNode and dstNode are road graph node indices.
    /// </summary>
    public static Route FindPathRoad(int srcNode, int dstNode, bool closures) {
        if (closures)
            return FindPath(roads, roads.closedNodes, roads.closedWays, srcNode, dstNode);
        else
            return FindPath(roads, null, null, srcNode, dstNode);
    }
    /// <summary>
    /// Same as FindPathRoad, on the rail graph.
    /// </summary>
    public static Route FindPathRail(int srcNode, int dstNode, bool closures) {
        if (closures)
            return FindPath(rails, rails.closedNodes, rails.closedWays, srcNode, dstNode);
        else
            return FindPath(rails, null, null, srcNode, dstNode);
    }
    /// <summary>
    /// For every node, finds the shortest distance to the nearest seed, the next node towards it
    /// and the way used, seeding nodeIndex0 and optionally nodeIndex1 at distance 0. It uses a
    /// plain FIFO list, not a priority queue: a node is queued again whenever its distance
    /// improves, and the loop ends once no distance changes, which converges to shortest distances
    /// for non-negative neighbour costs. Unreached nodes keep float.MaxValue.
    /// </summary>
    static (float dst, int prev, int way)[] FillPathFindingMap(Graph graph, List<int> closedNodes, List<int> closedWays, int nodeIndex0, int nodeIndex1 = -1) {
        var nodes = graph.nodes;
        // prev and way stay 0 for the seeds; FillPath stops on a zero distance before reading
        // them.
        var map = new (float dst, int prev, int way)[nodes.Length];
        for (int i = 0; i < nodes.Length; ++i)
            map[i].dst = float.MaxValue;
        map[nodeIndex0].dst = 0f;
        var queue = new List<int>() { nodeIndex0 };
        // With a second seed, each node gets its distance to the nearer of the two.
        if (nodeIndex1 != -1)
        {
            map[nodeIndex1].dst = 0f;
            queue.Add(nodeIndex1);
        }
        while (queue.Count > 0) {
            var index = queue[0];
            // RemoveAt(0) shifts the whole list, so each pop costs time proportional to the queue
            // length.
            queue.RemoveAt(0);
            for (int i = nodes[index].firstNeighbourIndex; i <= nodes[index].lastNeighbourIndex; ++i) {
                var neighbour = graph.neighbours[i];
                // Filtering runs only when closure lists are passed. Once closedNodes is non-null,
                // closedWays is read as well, so callers pass both lists or neither.
                if (closedNodes != null) {
                    if (closedNodes.Count > 0 || closedWays.Count > 0) {
                        if (closedWays.Contains(neighbour.wayIndex))
                            continue;
                        // A way is blocked when any closed index falls inside its midpoint range,
                        // so closing one bend cuts the whole way in both directions.
                        var way = graph.ways[neighbour.wayIndex];
                        var exit = false;
                        foreach (var node in closedNodes) {
                            if (node >= way.firstMidPointIndex && node <= way.lastMidPointIndex) {
                                exit = true;
                                break;
                            }
                        }
                        if (exit)
                            continue;
                    }
                }
                var oldDist = map[neighbour.nodeIndex].dst;
                var newDist = map[index].dst + neighbour.distance;
                // Only a strictly shorter distance overwrites an entry, so on ties the first
                // predecessor found is kept.
                if (newDist < oldDist) {
                    map[neighbour.nodeIndex] = (newDist, index, neighbour.wayIndex);
                    queue.Add(neighbour.nodeIndex);
                }
            }
        }
        return map;
    }
    /// <summary>
    /// Appends position indices from srcNodeIndex to the seed it reaches, inserting each way's
    /// midpoints in travel order. The loop stops at the first node with distance 0, which is a
    /// seed. length is the node's map distance, a sum of neighbour distances rather than of
    /// way.length values.
    /// </summary>
    static void FillPath(List<int> path, Graph graph, (float dst, int prev, int way)[] map, int srcNodeIndex, out float length) {
        length = map[srcNodeIndex].dst;
        var node = srcNodeIndex;
        while (map[node].dst != 0)
        {
            var prev = map[node].prev;
            var way = graph.ways[map[node].way];
            path.Add(node);
            // Leaving from node0, the midpoints run first to last; otherwise last to first. For
            // example a way from node 2 to node 5 with midpoints 10..12, walked from 5, emits 5,
            // 12, 11, 10, and 2 follows on the next step.
            if (way.node0Index == node) {
                for (var i = way.firstMidPointIndex; i <= way.lastMidPointIndex; ++i)
                    path.Add(i);
            } else {
                for (var i = way.lastMidPointIndex; i >= way.firstMidPointIndex; --i)
                    path.Add(i);
            }
            node = prev;
        }
        // The seed closes the path, so a source that is already a seed yields a one-entry list.
        path.Add(node);
    }
    /// <summary>
    /// Floods from dstNode so that predecessors point towards it, then walks from srcNode, giving a
    /// list that runs from source to destination. Returns null when the destination cannot be
    /// reached under the given closures.
    /// </summary>
    public static Route FindPath(Graph graph, List<int> closedNodes, List<int> closedWays, int srcNode, int dstNode) {
        var map = FillPathFindingMap(graph, closedNodes, closedWays, dstNode);
        if (map[srcNode].dst != float.MaxValue) {
            var path = new List<int>();
            FillPath(path, graph, map, srcNode, out var length);
            return Route.CreateGroundRoute(graph, path, length);
        }
        return null;
    }
    /// <summary>
    /// Swaps so cityIndex1 &lt; cityIndex2, then indexes the upper triangle: with num = n -
    /// cityIndex1, earlier rows hold (n(n-1) - num(num-1))/2 entries. For n = 4 and cities (3,1):
    /// swapped to (1,3), num = 3, (12 - 6)/2 = 3, plus 3-1-1 = 1 gives index 4, the pair (1,3).
    /// Equal indices return 0 without reading the table.
    /// </summary>
    public static float CityDistance(float []distances, int cityIndex1, int cityIndex2) {
        if (cityIndex1 == cityIndex2)
            return 0;
        if (cityIndex1 > cityIndex2) {
            var index = cityIndex1;
            cityIndex1 = cityIndex2;
            cityIndex2 = index;
        }
        var num = cityCount - cityIndex1;
        var index2 = (cityCount * (cityCount - 1) - num * (num - 1)) / 2 + (cityIndex2 - cityIndex1 - 1);
        return distances[index2];
    }
    /// <summary>
    /// Road and rail read the precomputed tables; air is the straight distance between scaled city
    /// positions; any other travel type returns -1.
    /// </summary>
    public static float CityDistance(TravelType travelType, int cityIndex1, int cityIndex2) {
        switch (travelType)
        {
            case TravelType.Road:
                return CityDistance(cityRoadDistances, cityIndex1, cityIndex2);
            case TravelType.Rail:
                return CityDistance(cityRailDistances, cityIndex1, cityIndex2);
            case TravelType.Air:
                return Vector2.Distance(cities[cityIndex1].position, cities[cityIndex2].position);
        }
        return -1;
    }
    /// <summary>
    /// Linear scan for the way whose inclusive midpoint range holds the index; returns 0 when none
    /// matches.
    /// </summary>
    static int FindWayIndexFromMidPointIndex(Graph graph, int midPointIndex) {
        var ways = graph.ways;
        for (int i = 0, count = ways.Length; i < count; ++i) {
            if (midPointIndex >= ways[i].firstMidPointIndex && midPointIndex <= ways[i].lastMidPointIndex)
                return i;
        }
        return 0;
    }
    /// <summary>
    /// Matches the endpoints in either order and returns the first such way, or 0 when none
    /// matches.
    /// </summary>
    static int FindWayIndexFromNodes(Graph graph, int node0Index, int node1Index) {
        var ways = graph.ways;
        for (int i = 0, count = ways.Length; i < count; ++i) {
            if ((ways[i].node0Index == node0Index && ways[i].node1Index == node1Index) || (ways[i].node0Index == node1Index && ways[i].node1Index == node0Index))
                return i;
        }
        return 0;
    }
    /// <summary>
    /// Reroutes from a point on an existing path to the nearer of one or two destination nodes. The
    /// point is path[pathIndex] when pathDist is 0, otherwise pathDist along the segment from
    /// path[pathIndex] to path[pathIndex + dir]. Returns the new path and the point's distance from
    /// that path's first entry along its first segment; length is the total. A null path with
    /// length 0 means no destination can be reached under the closures.
    /// </summary>
    static (List<int> path, float length) FindPath(Graph graph, List<int> closedNodes, List<int> closedWays, int dstNodeIndex0, int dstNodeIndex1, List<int> path, int pathIndex, float pathDist, int dir, out float length) {
        var map = FillPathFindingMap(graph, closedNodes, closedWays, dstNodeIndex0, dstNodeIndex1);
        // A zero offset puts the point exactly on path[pathIndex], so only that index matters.
        if (pathDist == 0) {
            var nodeIndex = path[pathIndex];
            if (nodeIndex < graph.nodes.Length) {
                if (map[nodeIndex].dst != float.MaxValue) {
                    var newPath = new List<int>();
                    FillPath(newPath, graph, map, nodeIndex, out length);
                    // A one-entry result means the current node is itself a destination. The
                    // neighbouring path entry goes in front so the route keeps a segment, and the
                    // returned offset equals that segment's length, placing the point at its far
                    // end. With pathIndex 0 the following entry is used.
                    if (newPath.Count == 1) {
                        var innerNodeIndex = pathIndex > 0 ? path[pathIndex - 1] : path[pathIndex + 1];
                        var newDist = (graph.positions[nodeIndex] - graph.positions[innerNodeIndex]).magnitude;
                        newPath.Insert(0, innerNodeIndex);
                        return (newPath, newDist);
                    } else {
                        return (newPath, 0);
                    }
                }
                length = 0;
                return (null, 0);
            } else {
                // The point is a midpoint and can leave its way through either endpoint.
                // all0length is the distance back to node0 through earlier midpoints and
                // all1length the distance forward to node1; a closed midpoint other than the
                // current one rules out that side.
                var wayIndex = FindWayIndexFromMidPointIndex(graph, nodeIndex);
                var way = graph.ways[wayIndex];
                if (closedWays != null && closedWays.Contains(wayIndex)) {
                    length = 0f;
                    return (null, 0);
                }
                var all0length = 0f;
                var exit0 = false;
                var prevIndex = way.node0Index;
                for (int i = way.firstMidPointIndex; i <= nodeIndex; ++i) {
                    if (closedNodes != null && closedNodes.Contains(i) && i != nodeIndex) {
                        exit0 = true;
                    }
                    all0length += (graph.positions[i] - graph.positions[prevIndex]).magnitude;
                    prevIndex = i;
                }
                var all1length = 0f;
                var exit1 = false;
                prevIndex = way.node1Index;
                for (int i = way.lastMidPointIndex; i >= nodeIndex; --i) {
                    if (closedNodes != null && closedNodes.Contains(i) && i != nodeIndex) {
                        exit1 = true;
                    }
                    all1length += (graph.positions[i] - graph.positions[prevIndex]).magnitude;
                    prevIndex = i;
                }
                var result = new List<int>();
                // node0 wins only when its side is open, reachable and strictly cheaper overall;
                // otherwise node1 is tried, so ties go to node1.
                if (!exit0 && map[way.node0Index].dst != float.MaxValue && map[way.node0Index].dst + all0length < map[way.node1Index].dst + all1length) {
                    for (var i = nodeIndex; i >= way.firstMidPointIndex; --i)
                        result.Add(i);
                    FillPath(result, graph, map, way.node0Index, out length);
                    length += all0length;
                    return (result, 0);
                } else if (!exit1 && map[way.node1Index].dst != float.MaxValue) {
                    for (var i = nodeIndex; i <= way.lastMidPointIndex; ++i)
                        result.Add(i);
                    FillPath(result, graph, map, way.node1Index, out length);
                    length += all1length;
                    return (result, 0);
                } else {
                    length = 0f;
                    return (null, 0);
                }
            }
        } else {
            // dir picks the next path entry, so the segment runs from path0Index towards
            // path1Index. The four cases below depend on whether each end is a graph node or a
            // midpoint.
            var path0Index = path[pathIndex];
            var path1Index = path[pathIndex + dir];
            if (path0Index < graph.nodes.Length) {
                if (path1Index < graph.nodes.Length) {
                    var wayIndex = FindWayIndexFromNodes(graph, path0Index, path1Index);
                    if (closedWays != null && closedWays.Contains(wayIndex)) {
                        length = 0f;
                        return (null, 0);
                    }
                    // Turning back costs map[path0].dst + pathDist and going on costs
                    // map[path1].dst + (distance - pathDist). For example, a segment 10 long with
                    // pathDist 3 and node distances 20 and 25 gives 23 against 32, so the route
                    // turns back. Either way, length adds the whole segment.
                    var distance = (graph.positions[path1Index] - graph.positions[path0Index]).magnitude;
                    var result = new List<int>();
                    if (map[path0Index].dst != float.MaxValue && map[path0Index].dst + pathDist < map[path1Index].dst + (distance - pathDist)) {
                        result.Add(path1Index);
                        FillPath(result, graph, map, path0Index, out length);
                        length += distance;
                        return (result, distance - pathDist);
                    } else if (map[path1Index].dst != float.MaxValue) {
                        result.Add(path0Index);
                        FillPath(result, graph, map, path1Index, out length);
                        length += distance;
                        return (result, pathDist);
                    } else {
                        length = 0f;
                        return (null, 0);
                    }
                } else {
                    // path1Index is a midpoint, so going on means running the whole way to its
                    // other endpoint; a closed midpoint on the way blocks only that option.
                    var wayIndex = FindWayIndexFromMidPointIndex(graph, path1Index);
                    if (closedWays != null && closedWays.Contains(wayIndex)) {
                        length = 0f;
                        return (null, 0);
                    }
                    var way = graph.ways[wayIndex];
                    var otherIndex = path0Index == way.node0Index ? way.node1Index : way.node0Index;
                    var exit = false;
                    for (int i = way.firstMidPointIndex; i <= way.lastMidPointIndex; ++i) {
                        if (closedNodes != null && closedNodes.Contains(i)) {
                            exit = true;
                            break;
                        }
                    }
                    var result = new List<int>();
                    if (map[path0Index].dst != float.MaxValue && map[path0Index].dst + pathDist < map[otherIndex].dst + (way.length - pathDist)) {
                        result.Add(path1Index);
                        FillPath(result, graph, map, path0Index, out length);
                        var distance = (graph.positions[path1Index] - graph.positions[path0Index]).magnitude;
                        length += distance;
                        return (result, distance - pathDist);
                    } else if (!exit && map[otherIndex].dst != float.MaxValue) {
                        result.Add(path0Index);
                        if (path0Index == way.node0Index) {
                            for (int i = way.firstMidPointIndex; i <= way.lastMidPointIndex; ++i)
                                result.Add(i);
                        } else {
                            for (int i = way.lastMidPointIndex; i >= way.firstMidPointIndex; --i)
                                result.Add(i);
                        }
                        FillPath(result, graph, map, otherIndex, out length);
                        length += way.length;
                        return (result, pathDist);
                    } else {
                        length = 0f;
                        return (null, 0);
                    }
                }
            } else if (path1Index < graph.nodes.Length) {
                // Mirror case: the segment starts at a midpoint and ends at node path1Index. Going
                // on reaches path1 directly, while turning back runs the whole way to its other
                // endpoint at cost way.length - distance + pathDist.
                var wayIndex = FindWayIndexFromMidPointIndex(graph, path0Index);
                if (closedWays != null && closedWays.Contains(wayIndex)) {
                    length = 0f;
                    return (null, 0);
                }
                var way = graph.ways[wayIndex];
                var otherIndex = path1Index == way.node0Index ? way.node1Index : way.node0Index;
                var exit = false;
                for (int i = way.firstMidPointIndex; i <= way.lastMidPointIndex; ++i) {
                    if (closedNodes != null && closedNodes.Contains(i)) {
                        exit = true;
                        break;
                    }
                }
                var distance = (graph.positions[path1Index] - graph.positions[path0Index]).magnitude;
                var result = new List<int>();
                if (map[path1Index].dst != float.MaxValue && map[path1Index].dst + (distance - pathDist) < map[otherIndex].dst + (way.length - distance + pathDist)) {
                    result.Add(path0Index);
                    FillPath(result, graph, map, path1Index, out length);
                    length += distance;
                    return (result, pathDist);
                } else if (!exit && map[otherIndex].dst != float.MaxValue) {
                    result.Add(path1Index);
                    if (path1Index == way.node0Index) {
                        for (int i = way.firstMidPointIndex; i <= way.lastMidPointIndex; ++i)
                            result.Add(i);
                    } else {
                        for (int i = way.lastMidPointIndex; i >= way.firstMidPointIndex; --i)
                            result.Add(i);
                    }
                    FillPath(result, graph, map, otherIndex, out length);
                    length += way.length;
                    return (result, distance - pathDist);
                } else {
                    length = 0f;
                    return (null, 0);
                }
            } else {
                // Both ends are midpoints of the same way, found from path0Index.
                var wayIndex = FindWayIndexFromMidPointIndex(graph, path0Index);
                if (closedWays != null && closedWays.Contains(wayIndex)) {
                    length = 0f;
                    return (null, 0);
                }
                var way = graph.ways[wayIndex];
                var distance = (graph.positions[path1Index] - graph.positions[path0Index]).magnitude;
                // Midpoint indices rise from node0 towards node1, so after this swap path0Index is
                // the end nearer node0 and pathDist is measured from it; for example distance 4
                // and pathDist 1 become pathDist 3.
                if (path1Index < path0Index) {
                    var index = path0Index;
                    path0Index = path1Index;
                    path1Index = index;
                    pathDist = distance - pathDist;
                }
                // part0length runs from node0 to path0Index and part1length from node1 to
                // path1Index; a closed midpoint anywhere on a part, including the segment end
                // itself, rules out leaving through it.
                var part0length = 0f;
                var exit0 = false;
                var prevIndex = way.node0Index;
                for (int i = way.firstMidPointIndex; i <= path0Index; ++i) {
                    if (closedNodes != null && closedNodes.Contains(i)) {
                        exit0 = true;
                    }
                    part0length += (graph.positions[i] - graph.positions[prevIndex]).magnitude;
                    prevIndex = i;
                }
                var part1length = 0f;
                var exit1 = false;
                prevIndex = way.node1Index;
                for (int i = way.lastMidPointIndex; i >= path1Index; --i) {
                    if (closedNodes != null && closedNodes.Contains(i)) {
                        exit1 = true;
                    }
                    part1length += (graph.positions[i] - graph.positions[prevIndex]).magnitude;
                    prevIndex = i;
                }
                var result = new List<int>();
                // Leaving through node0 costs its distance plus part0length plus pathDist; through
                // node1, its distance plus part1length plus the rest of the segment.
                if (!exit0 && map[way.node0Index].dst != float.MaxValue && map[way.node0Index].dst + part0length + pathDist < map[way.node1Index].dst + part1length + (distance - pathDist)) {
                    for (int i = path1Index; i >= way.firstMidPointIndex; --i)
                        result.Add(i);
                    FillPath(result, graph, map, way.node0Index, out length);
                    length += part0length + distance;
                    return (result, distance - pathDist);
                } else if (!exit1 && map[way.node1Index].dst != float.MaxValue) {
                    for (int i = path0Index; i <= way.lastMidPointIndex; ++i)
                        result.Add(i);
                    FillPath(result, graph, map, way.node1Index, out length);
                    length += part1length + distance;
                    return (result, pathDist);
                } else {
                    length = 0f;
                    return (null, 0);
                }
            }
        }
    }
    /// <summary>
    /// Adds dst: 0 when the new path ends at dstNodeIndex0, otherwise 1, so the caller knows which
    /// destination was chosen; a null path also reports 0.
    /// </summary>
    public static (List<int> path, float length) FindPath(Graph graph, List<int> closedNodes, List<int> closedWays, int dstNodeIndex0, int dstNodeIndex1, List<int> path, int pathIndex, float pathDist, int dir, out float length, out int dst) {
        var (res, dist) = FindPath(graph, closedNodes, closedWays, dstNodeIndex0, dstNodeIndex1, path, pathIndex, pathDist, dir, out length);
        if (res != null) {
            dst = res[res.Count - 1] == dstNodeIndex0 ? 0 : 1;
        } else dst = 0;
        return (res, dist);
    }
    /// <summary>
    /// Handles the road closures before the rail closures; both graphs must already exist, so Load
    /// runs before this.
    /// </summary>
    public static void Serialize(Serializer serializer) {
        roads.Serialize(serializer);
        rails.Serialize(serializer);
    }
}
