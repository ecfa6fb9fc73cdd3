/*
 * Models a path a vehicle follows and tracks progress along it. Route is an abstract serializable
 * base with two private forms made only through the static factories: a ground route that walks a
 * list of node indices in a Map.Graph, and an air route that is one straight segment between two
 * points. Position holds a route plus the traveler's state (last node passed, distance past it,
 * direction and total distance) and forwards movement, closure and speed-limit queries to the
 * route's protected methods. On Reroute it wraps the new route in a fresh Position that runs
 * forward from the new route's first node.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class Route : Serializer.SerializableObject
{
    /// <summary>
    /// Route over a road or rail graph; path holds node indices into graph.positions, and length is
    /// stored as given rather than recomputed from them.
    /// </summary>
    private class GroundRoute : Route
    {
        private Map.Graph graph;
        private List<int> path;
        private float length;

        public override int NodeCount => path.Count;
        public override float Length => length;

        /// <summary>
        /// Builds a new list on every read, one point per path node, by looking each index up in
        /// graph.positions.
        /// </summary>
        public override List<Vector2> Positions
        {
            get
            {
                List<Vector2> pos = new List<Vector2>(path.Count);

                for (int i = 0; i < path.Count; i++)
                {
                    pos.Add(graph.positions[path[i]]);
                }

                return pos;
            }
        }

        public override List<int> Path => path;

        /// <summary>
        /// Returns the last path node when moving forward (dir &gt; 0) and the first otherwise,
        /// i.e. the node the traveler ends at.
        /// </summary>
        public override int DestinationNodeIndex(int dir)
        {
            return path[dir > 0 ? path.Count - 1 : 0];
        }

        /// <summary>
        /// Returns indices into Map.cities, in path order, for each path node that is some city's
        /// station node; the road graph matches roadNodeIndex and any other graph matches
        /// railNodeIndex.
        /// </summary>
        public override int[] AllStationsOnTheRoute
        {
            get
            {
                List<int> stations = new List<int>();

                if (graph == Map.roads)
                {
                    foreach(int nodeIndex in path)
                    {
                        // Node indices at or above graph.nodes.Length are skipped, so only those
                        // below it can be stations.
                        if(nodeIndex<graph.nodes.Length)
                        {
                            for (int i = 0, cnt = Map.cities.Length; i < cnt; i++)
                            {
                                if(nodeIndex==Map.cities[i].roadNodeIndex)
                                {
                                    stations.Add(i);
                                    // Stop at the first matching city so one node adds at most one
                                    // entry; a city passed twice is listed twice.
                                    break;
                                }
                            }
                        }
                    }
                }
                else
                {
                    foreach (int nodeIndex in path)
                    {
                        if (nodeIndex < graph.nodes.Length)
                        {
                            for (int i = 0, cnt = Map.cities.Length; i < cnt; i++)
                            {
                                if (nodeIndex == Map.cities[i].railNodeIndex)
                                {
                                    stations.Add(i);
                                    break;
                                }
                            }
                        }
                    }
                }


                return stations.ToArray();
            }
        }

        public GroundRoute(Serializer.LoadConstructor loadConstructor) : base(loadConstructor) { }

        internal GroundRoute(Map.Graph graph, List<int> path, float length)
        {
            this.graph = graph;
            this.path = path;
            this.length = length;
        }

        /// <summary>
        /// Advances pathDist, the distance past path[pathIndex] toward path[pathIndex + dir], by
        /// distance and steps over whole segments until the remainder fits in one. Example:
        /// segments of 3 and 4, pathIndex 0, pathDist 1, distance 5: pathDist 6 passes the first
        /// segment leaving 3 at pathIndex 1, and 3 &lt; 4 puts the point 0.75 along the second.
        /// With distance 10 instead both segments are passed with 4 left over, so distanceTraveled
        /// becomes 6 and it returns true.
        /// </summary>
        protected override bool Move(ref int pathIndex, ref float pathDist, int dir, float distance, out float distanceTraveled, out Vector2 position)
        {
            pathDist += distance;
            distanceTraveled = distance;

            int nextIndex = pathIndex + dir;
            // endIndex is one step past the last node in the direction of travel; pathIndex + dir
            // must still be a valid index on entry, so Move must not be called again after it
            // returned true.
            int endIndex = dir > 0 ? path.Count : -1;

            Vector2 pos0;
            Vector2 pos1;
            float segmentDist;

            while (true)
            {
                pos0 = graph.positions[path[pathIndex]];
                pos1 = graph.positions[path[nextIndex]];
                segmentDist = (pos1 - pos0).magnitude;
                // With pathDist non-negative a zero-length segment never passes this test, so it
                // is stepped over and the interpolation below never divides by zero.
                if (pathDist < segmentDist)
                {
                    break;
                }
                pathDist -= segmentDist;
                pathIndex = nextIndex;
                nextIndex = pathIndex + dir;

                if (nextIndex == endIndex)
                {
                    // Distance beyond the end node is not travelled: it is taken off the reported
                    // distance and the traveler is pinned on the end node.
                    distanceTraveled -= pathDist;
                    pathDist = 0;
                    position = pos1;
                    return true;
                }
            }

            // t lies in [0, 1) and is the fraction of the current segment already covered.
            float t = pathDist / segmentDist;
            position = (pos1 - pos0) * t + pos0;
            return false;
        }


        /// <summary>
        /// Looks up both candidate cities' station nodes on this route's own graph (road or rail)
        /// and asks Map.FindPath for a new path from the current progress, passing closed nodes and
        /// ways only when closures is true. The float in the result becomes the new Position's
        /// starting offset; a null path yields (null, 0), which Position turns into null.
        /// </summary>
        protected override (Route, float) Reroute(int pathIndex, float pathDist, int dir, int dstStationIndex0, int dstStationIndex1, bool closures, out int dst)
        {
            int startNodeIndex;
            int dstNodeIndex;
            if (graph == Map.roads)
            {
                startNodeIndex = Map.cities[dstStationIndex0].roadNodeIndex;
                dstNodeIndex = Map.cities[dstStationIndex1].roadNodeIndex;
            }
            else
            {
                startNodeIndex = Map.cities[dstStationIndex0].railNodeIndex;
                dstNodeIndex = Map.cities[dstStationIndex1].railNodeIndex;
            }

            var result = Map.FindPath(graph, closures ? graph.closedNodes : null, closures ? graph.closedWays : null, startNodeIndex, dstNodeIndex, path, pathIndex, pathDist, dir, out float totalLength, out dst);
            if (result.Item1 != null)
            {
                return (Route.CreateGroundRoute(graph, result.Item1, totalLength), result.Item2);
            }

            return (null, 0);
        }

        /// <summary>
        /// Node-based form: passes the same node as both endpoints to Map.FindPath and drops the
        /// chosen-endpoint output.
        /// </summary>
        protected override (Route, float) Reroute(int pathIndex, float pathDist, int dir, int dstNodeIndex, bool closures)
        {
            var result = Map.FindPath(graph, closures ? graph.closedNodes : null, closures ? graph.closedWays : null, dstNodeIndex, dstNodeIndex, path, pathIndex, pathDist, dir, out float totalLength, out int dst);
            if (result.Item1 != null)
            {
                return (Route.CreateGroundRoute(graph, result.Item1, totalLength), result.Item2);
            }

            return (null, 0);
        }

        /// <summary>
        /// Searches only indices strictly after pathIndex, so the current node itself is not
        /// checked.
        /// </summary>
        private bool CheckPathForward(int pathIndex, int nodeIndex)
        {
            for(int i=pathIndex+1; i<path.Count;i++)
            {
                if(path[i]==nodeIndex)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Mirror of CheckPathForward over indices strictly before pathIndex.
        /// </summary>
        private bool CheckPathBackward(int pathIndex, int nodeIndex)
        {
            for (int i = pathIndex-1; i >= 0; i--)
            {
                if (path[i] == nodeIndex)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Reports whether something closed lies ahead in the direction of travel: a closed node
        /// among the path nodes past pathIndex, or a closed way with either end node there.
        /// pathDist is not used, and a way counts even if only one of its ends is ahead. Cost grows
        /// with closed ways times remaining path length.
        /// </summary>
        protected override bool HasClosure(int pathIndex, float pathDist, int dir)
        {
            List<int> closedNodes = graph.closedNodes;
            List<int> closedWays = graph.closedWays;
            if (dir > 0)
            {
                for (int i = pathIndex + 1; i < path.Count; i++)
                {
                    int nodeIndex = path[i];
                    if (closedNodes.Contains(nodeIndex))
                    {
                        return true;
                    }
                }
                foreach (int wayIndex in closedWays)
                {
                    if (CheckPathForward(pathIndex, graph.ways[wayIndex].node0Index))
                    {
                        return true;
                    }
                    if (CheckPathForward(pathIndex, graph.ways[wayIndex].node1Index))
                    {
                        return true;
                    }
                }
            }
            else
            {
                for (int i = pathIndex - 1; i >= 0; i--)
                {
                    int nodeIndex = path[i];
                    if (closedNodes.Contains(nodeIndex))
                    {
                        return true;
                    }
                }
                foreach (int wayIndex in closedWays)
                {
                    if (CheckPathBackward(pathIndex, graph.ways[wayIndex].node0Index))
                    {
                        return true;
                    }
                    if (CheckPathBackward(pathIndex, graph.ways[wayIndex].node1Index))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the speed cap between two path positions, or -1 for none. Both nodes must be at
        /// or above graph.nodes.Length and inside the same slow segment's inclusive
        /// NodeIndex0..NodeIndex1 range; the first matching segment wins. Example: a segment
        /// 100..120 with MaxSpeed 60 gives 60 for nodes 105 and 106, but -1 for 119 and 121.
        /// </summary>
        protected override int LimitedSpeed(int pathIndex0, int pathIndex1)
        {
            int node0 = path[pathIndex0];
            int node1 = path[pathIndex1];

            if(node0 < graph.nodes.Length)
            {
                return -1;
            }
            if (node1 < graph.nodes.Length)
            {
                return -1;
            }

            foreach(var slowSegment in graph.slowSegments)
            {
                if(node0  >= slowSegment.NodeIndex0 && node0 <= slowSegment.NodeIndex1 && node1 >= slowSegment.NodeIndex0 && node1 <= slowSegment.NodeIndex1)
                {
                    return slowSegment.MaxSpeed;
                }
            }

            return -1;
        }

        /// <summary>
        /// Routes count as the same only if both are ground routes on the same graph with exactly
        /// equal float length and an identical node sequence; any mismatch returns true.
        /// </summary>
        protected override bool IsDifferent(Route route)
        {
            if(!(route is GroundRoute))
            {
                return true;
            }
            GroundRoute alternative = route as GroundRoute;
            if(graph != alternative.graph)
            {
                return true;
            }
            if (length != alternative.length)
            {
                return true;
            }
            if (path.Count != alternative.path.Count)
            {
                return true;
            }
            for (int i=0, cnt=path.Count;i<cnt;i++)
            {
                if(path[i] != alternative.path[i])
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Fields are passed by ref in a fixed order (graph, path, length), which defines the
        /// serialized layout of a ground route; reordering or inserting fields changes that layout.
        /// </summary>
        protected override void Serialize(Serializer serializer)
        {
            serializer.Serialize(ref graph);
            serializer.SerializeList(ref path, (ref int v) => serializer.Serialize(ref v));
            serializer.Serialize(ref length);
        }
    }

    /// <summary>
    /// Straight-line route between two points; length is the distance between them, computed once
    /// in the constructor.
    /// </summary>
    private class AirRoute : Route
    {
        private Vector2 srcPosition;
        private Vector2 dstPosition;
        private float length;

        public override int NodeCount => 2;
        public override float Length => length;

        public override List<Vector2> Positions 
        {
            get
            {
                List<Vector2> positions = new List<Vector2>();
                positions.Add(srcPosition);
                positions.Add(dstPosition);
                return positions;
            }
        }

        /// <summary>
        /// An air route has no graph path, so Path is null, DestinationNodeIndex is -1 and no
        /// stations are reported.
        /// </summary>
        public override List<int> Path => null;

        public override int DestinationNodeIndex(int dir)
        {
            return -1;
        }

        public override int[] AllStationsOnTheRoute => new int[0];

        public AirRoute(Serializer.LoadConstructor loadConstructor) : base(loadConstructor) { }

        internal AirRoute(Vector2 srcPosition, Vector2 dstPosition)
        {
            this.srcPosition = srcPosition;
            this.dstPosition = dstPosition;
            this.length = (dstPosition - srcPosition).magnitude;
        }

        /// <summary>
        /// pathDist counts from the start end for the direction of travel, srcPosition when dir
        /// &gt; 0 and dstPosition otherwise; pathIndex is ignored. On reaching length it clamps,
        /// reports only the distance that fit and returns true, leaving pathDist at length rather
        /// than 0. Example: length 10, pathDist 8, distance 5 gives 13, so distanceTraveled is 2
        /// and the traveler sits on the far end. A zero-length route arrives on the first call
        /// without dividing by zero.
        /// </summary>
        protected override bool Move(ref int pathIndex, ref float pathDist, int dir, float distance, out float distanceTraveled, out Vector2 position)
        {
            pathDist += distance;
            distanceTraveled = distance;

            Vector2 d = dstPosition - srcPosition;

            if (pathDist >= length)
            {
                distanceTraveled -= pathDist - length;
                pathDist = length;

                position = dir > 0 ? dstPosition : srcPosition;
                return true;
            }


            float t = pathDist / length;
            position = dir > 0 ?  srcPosition + d*t : dstPosition - d*t;
            return false;

        }

        /// <summary>
        /// Starts a new air route at the current point and heads for whichever candidate city is
        /// nearer, reporting 0 or 1 in dst; equal distances pick the second city, and closures and
        /// pathIndex are ignored. Example: a point 3 units from city A and 5 from city B gives a
        /// route to A with dst 0 and a starting offset of 0.
        /// </summary>
        protected override (Route, float) Reroute(int pathIndex, float pathDist, int dir, int dstStationIndex0, int dstStationIndex1, bool closure, out int dst)
        {
            Vector2 diff = dstPosition-srcPosition;
            float t = pathDist / diff.magnitude;
            // Recomputes the current point the same way Move does, measuring from srcPosition when
            // moving forward and from dstPosition otherwise.
            Vector2 newSrcPos =dir>0? diff * t + srcPosition : dstPosition - diff * t;
            Vector2 newDstPos;
            if(dstStationIndex1==dstStationIndex0)
            {
                newDstPos = Map.cities[dstStationIndex0].position;
                dst = 0;
            }
            else
            {
                float dist0 = (Map.cities[dstStationIndex0].position - newSrcPos).magnitude;
                float dist1 = (Map.cities[dstStationIndex1].position - newSrcPos).magnitude;

                if(dist0<dist1)
                {
                    newDstPos = Map.cities[dstStationIndex0].position;
                    dst = 0;
                }
                else
                {
                    newDstPos = Map.cities[dstStationIndex1].position;
                    dst = 1;
                }
            }

            return (Route.CreateAirRoute(newSrcPos, newDstPos), 0f);
        }

        /// <summary>
        /// Returns a route with the same endpoints and keeps the current pathDist as the starting
        /// offset; the node index is ignored.
        /// </summary>
        protected override (Route, float) Reroute(int pathIndex, float pathDist, int dir, int dstNodeIndex, bool closure)
        {
            return (Route.CreateAirRoute(srcPosition, dstPosition), pathDist);
        }

        /// <summary>
        /// Air routes have no closures and no speed caps; LimitedSpeed uses -1 for no cap, as
        /// ground routes do.
        /// </summary>
        protected override bool HasClosure(int pathIndex, float pathDist, int dir)
        {
            return false;
        }

        protected override int LimitedSpeed(int pathIndex0, int pathIndex1)
        {
            return -1;
        }

        /// <summary>
        /// Compares only the endpoints, since length follows from them; Unity's Vector2 != treats
        /// nearly equal vectors as equal.
        /// </summary>
        protected override bool IsDifferent(Route route)
        {
            if (!(route is AirRoute))
            {
                return true;
            }
            AirRoute alternative = route as AirRoute;

            return srcPosition!=alternative.srcPosition || dstPosition!=alternative.dstPosition;
        }

        protected override void Serialize(Serializer serializer)
        {
            serializer.Serialize(ref srcPosition);
            serializer.Serialize(ref dstPosition);
            serializer.Serialize(ref length);
        }
    }

    /// <summary>
    /// Traveler state on a route: pathIndex is the last node passed, pathDist the distance past it,
    /// dir the direction (positive is forward), and totalDistanceTraveled the running sum behind
    /// DistanceLeft.
    /// </summary>
    public class Position : Serializer.SerializableObject
    {
        private Route route;

        private int pathIndex;
        private float pathDist;
        private int dir;

        private float totalDistanceTraveled;

        public List<Vector2> Positions => route.Positions;
        public List<int> Path => route.Path;
        public float Length => route.Length;
        public float TotalDistanceTraveled => totalDistanceTraveled;
        /// <summary>
        /// Because a rerouted Position starts with totalDistanceTraveled equal to its offset, this
        /// gives the distance left from the current point on the new route.
        /// </summary>
        public float DistanceLeft => Mathf.Max(0, route.Length - totalDistanceTraveled);
        /// <summary>
        /// Cap for the segment being travelled, or -1; on a ground route it reads path[pathIndex +
        /// dir], so a next node must exist.
        /// </summary>
        public int LimitedSpeed => route.LimitedSpeed(pathIndex, pathIndex+dir);

        /// <summary>
        /// Leaves every field at its default for Serialize to fill by ref.
        /// </summary>
        public Position(Serializer.LoadConstructor loadConstructor) { }

        public Position(Route route, int dir)
        {
            this.route = route;
            this.dir = dir;
            // Forward travel starts at the first node and backward travel at the last; for an air
            // route that is index 1, which its Move ignores.
            pathIndex = dir>0?0: route.NodeCount - 1;
            pathDist = 0;
            totalDistanceTraveled = 0; 
        }

        private Position(Route route, int pathIndex, float pathDist, int dir)
        {
            this.route = route;
            this.dir = dir;
            this.pathIndex = pathIndex;
            this.pathDist = pathDist;
            // The starting offset counts as already travelled, so DistanceLeft on the new route is
            // Length minus that offset.
            this.totalDistanceTraveled = pathDist;
        }

        public bool Move(float distance, out float distanceTraveled, out Vector2 position)
        {
            bool result = route.Move(ref pathIndex, ref pathDist, dir, distance, out distanceTraveled, out position);
            // Adds what the route reports as actually covered, which is less than distance on the
            // step that arrives.
            totalDistanceTraveled += distanceTraveled;
            return result;
        }

        /// <summary>
        /// Reroutes toward the end node of the current direction (ignored as -1 by air routes). A
        /// failed search returns null; any new Position starts at index 0 moving forward with the
        /// offset the route returned.
        /// </summary>
        public Position Reroute(bool closure)
        {
            int dstNodeIndex = route.DestinationNodeIndex(dir);
            var result = route.Reroute(pathIndex, pathDist, dir, dstNodeIndex, closure);
            if(result.Item1==null)
            {
                return null;
            }
            return new Position(result.Item1, 0, result.Item2, 1);
        }

        /// <summary>
        /// Single-station form: the station is passed as both candidates and the chosen-index
        /// output is discarded.
        /// </summary>
        public Position Reroute(int station, bool closure)
        {
            var result = route.Reroute(pathIndex, pathDist, dir, station, station, closure, out int dstIndex);
            if (result.Item1 == null)
            {
                return null;
            }
            return new Position(result.Item1, 0, result.Item2, 1);
        }

        /// <summary>
        /// For air routes dst is 0 for station0 and 1 for station1; for ground routes it is
        /// whatever Map.FindPath reports.
        /// </summary>
        public Position Reroute(int station0, int station1, bool closure, out int dst)
        {
            var result = route.Reroute(pathIndex, pathDist, dir, station0, station1, closure, out dst);
            if (result.Item1 == null)
            {
                return null;
            }
            return new Position(result.Item1, 0, result.Item2, 1);
        }

        public bool HasClosureAhead()
        {
            return route.HasClosure(pathIndex, pathDist, dir);
        }

        /// <summary>
        /// Compares only the underlying routes, not progress along them.
        /// </summary>
        public bool IsDifferent(Position alternativeRoutePosition)
        {
            return route.IsDifferent(alternativeRoutePosition.route);
        }

        /// <summary>
        /// Writes the route first, then the progress fields, in a fixed order that defines the
        /// stored layout.
        /// </summary>
        void Serializer.SerializableObject.Serialize(Serializer serializer)
        {
            serializer.Serialize(ref route);
            serializer.Serialize(ref pathIndex);
            serializer.Serialize(ref pathDist);
            serializer.Serialize(ref dir);
            serializer.Serialize(ref totalDistanceTraveled);
        }
    }

    /// <summary>
    /// Number of nodes in the route
    /// </summary>
    public abstract int NodeCount { get; }

    /// <summary>
    /// Lenght of the route
    /// </summary>
    public abstract float Length { get; }

    /// <summary>
    /// Postion of nodes on the route
    /// </summary>
    public abstract List<Vector2> Positions { get; }

    /// <summary>
    /// Route path, index is an index of graph node
    /// </summary>
    public abstract List<int> Path { get; }

    /// <summary>
    /// Returns destination node index of the route, path
    /// </summary>
    /// <param name="dir">Direction of the route( positive - forward, otherwise - backward)</param>
    public abstract int DestinationNodeIndex(int dir);

    /// <summary>
    /// City indices whose station nodes lie on the path, in path order; empty for air routes.
    /// </summary>
    public abstract int[] AllStationsOnTheRoute { get; }

    /// <summary>
    /// Advances from (pathIndex, pathDist) by distance in direction dir, updating both by ref;
    /// returns true on arrival and outputs the point reached and the distance actually covered.
    /// </summary>
    protected abstract bool Move(ref int pathIndex, ref float pathDist, int dir, float distance, out float distanceTraveled, out Vector2 position);
    /// <summary>
    /// Builds a new route from the current progress toward one of two candidate cities, returned
    /// with a starting offset, or (null, 0) on failure; dst tells which city was chosen.
    /// </summary>
    protected abstract (Route, float) Reroute(int pathIndex, float pathDist, int dir, int dstStationIndex0, int dstStationIndex1, bool closure, out int dst);
    /// <summary>
    /// Builds a new route from the current progress to a graph node, returned with a starting
    /// offset, or (null, 0) on failure.
    /// </summary>
    protected abstract (Route, float) Reroute(int pathIndex, float pathDist, int dir, int dstNodeIndex, bool closure);
    /// <summary>
    /// True if something closed lies ahead in direction dir.
    /// </summary>
    protected abstract bool HasClosure(int pathIndex, float pathDist, int dir);
    /// <summary>
    /// Speed cap between two path indices, or -1 when there is none.
    /// </summary>
    protected abstract int LimitedSpeed(int pathIndex0, int pathIndex1);
    /// <summary>
    /// True when the given route differs from this one in type or geometry.
    /// </summary>
    protected abstract bool IsDifferent(Route route);

    protected abstract void Serialize(Serializer serializer);

    /// <summary>
    /// Load constructor used by Serializer; subclasses restore their own fields in Serialize.
    /// </summary>
    public Route(Serializer.LoadConstructor loadConstructor)
    {
    }

    /// <summary>
    /// Internal, so only code in this assembly can derive; instances come from the factories below.
    /// </summary>
    internal Route() { }

    /// <summary>
    /// Forwards the interface call to the subclass's own Serialize.
    /// </summary>
    void Serializer.SerializableObject.Serialize(Serializer serializer)
    {
        Serialize(serializer);
    }

    /// <summary>
    /// length is stored as passed, not recomputed from the path.
    /// </summary>
    public static Route CreateGroundRoute(Map.Graph graph, List<int> path, float length)
    {
        return new GroundRoute(graph, path, length);
    }

    /// <summary>
    /// The route's length is derived from the two points in the constructor.
    /// </summary>
    public static Route CreateAirRoute(Vector2 srcPosition, Vector2 dstPosition)
    {
        return new AirRoute(srcPosition, dstPosition);
    }
}
