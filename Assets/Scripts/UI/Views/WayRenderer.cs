/*
 * Turns polylines into a single mesh: either every way of a Map.Graph plus fills at its nodes, or
 * a plain point list drawn solid, dashed or with cross ticks. Each public Setup gathers triangles,
 * centreline vertices and UV offset directions through the Add helpers, and then InitMesh replaces
 * the mesh contents. The first InitMesh captures the renderer's material along with its base
 * _Thickness and _OutlineThickness, which LineWidthMultiplier scales from then on.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
public class WayRenderer : MonoBehaviour
{
	private float lineWidthMultiplier = 1.0f;
	public float LineWidthMultiplier
	{
		get {
			return lineWidthMultiplier;
		}

		set {
			lineWidthMultiplier = value;
			// The material is assigned in InitMesh, so this setter needs a Setup call first;
			// scaling the cached originals keeps repeated sets from compounding.
			material.SetFloat("_Thickness", originalThickness * lineWidthMultiplier);
			material.SetFloat("_OutlineThickness", originalOutlineThickness * lineWidthMultiplier);
		}
	}

	private float originalThickness;
	private float originalOutlineThickness;
	private Material material;
	
	// Add a quad for a line segment from v0 to v1
	// Returns the normalized direction vector from v0 to v1
	Vector2 AddLineSegment(List<int> triangles, List<Vector3> vertices, List<Vector2> offsets, Vector2 v0, Vector2 v1)
	{
		// t is d turned a quarter clockwise. The two vertices at each end share a position and
		// differ only in ±t, which is stored in the UV channel for the material to spread.
		Vector2 d = (v1 - v0).normalized;
		Vector2 t = new Vector2(d.y, -d.x);

		// The four points
		int i = vertices.Count;
		vertices.Add(v0);
		offsets.Add(t);
		vertices.Add(v0);
		offsets.Add(-t);
		vertices.Add(v1);
		offsets.Add(t);
		vertices.Add(v1);
		offsets.Add(-t);

		triangles.Add(i);
		triangles.Add(i + 1);
		triangles.Add(i + 2);
		triangles.Add(i + 2);
		triangles.Add(i + 1);
		triangles.Add(i + 3);

		return d;
	}

	const float stepSize = 10f;
	const float crossSize = 2f;

	// Same as AddLineSegment with a distance remainder to apply offset of
	// the pattern
	private void AddDashedLineSegment(List<int> triangles, List<Vector3> vertices, List<Vector2> offsets, Vector2 v0, Vector2 v1, ref float remainder)
	{
		// remainder is how far past v0 the next dash begins, and on return it holds the same for
		// the following segment. The pattern is a 5 unit dash followed by an 8 unit gap. Starting
		// one period early lets a dash begun before v0 be drawn clipped: remainder 10 puts the
		// first dash at -3..2, drawn as 0..2.
		Vector2 d = v1 - v0;
		float length = d.magnitude;
		d /= length;
		Vector2 t = new Vector2(d.y, -d.x);

		float dashLength = 5f;
		float emptyLength = 8f;
		float position = remainder - (dashLength + emptyLength);
		while (position < length) {
			if (position + dashLength > 0) {
				Vector2 dv0 = d * Mathf.Clamp(position, 0f, length) + v0;
				Vector2 dv1 = d * Mathf.Clamp(position + dashLength, 0f, length) + v0;

				// The four points
				int i = vertices.Count;
				vertices.Add(dv0);
				// The ∓d terms on the start pair and ±d on the end pair extend each dash along the
				// line as well as sideways.
				offsets.Add(t - d);
				vertices.Add(dv0);
				offsets.Add(-t - d);
				vertices.Add(dv1);
				offsets.Add(t + d);
				vertices.Add(dv1);
				offsets.Add(-t + d);

				triangles.Add(i);
				triangles.Add(i + 1);
				triangles.Add(i + 2);
				triangles.Add(i + 2);
				triangles.Add(i + 1);
				triangles.Add(i + 3);
			}

			position += dashLength + emptyLength; 
		}

		// With remainder 0 and length 30, dashes fall at 0..5, 13..18 and 26..30, position ends at
		// 39, and 9 is left over.
		remainder = position - length;
	}

	/// <summary>
	/// Fills the wedge on the outer side of a bend at v0, between the edge of the previous quad and
	/// the edge of the next one. The centre vertex has no offset, and the other two take the
	/// outward perpendicular of each direction.
	/// </summary>
	void AddJoint(List<int> triangles, List<Vector3> vertices, List<Vector2> offsets, Vector2 prevD, Vector2 d, Vector2 v0)
	{
		Vector2 t = new Vector2(prevD.y, -prevD.x);

		// Determine which of the d direction vectors opens
		Vector2 ot0, ot1;
		// A negative dot means the new direction turns toward -t, so the outer side is the +t side
		// of both segments; otherwise the -t sides are used.
		if (Vector2.Dot(d, t) < 0) {
			ot0 = new Vector2(d.y, -d.x);
			ot1 = t;
		} else {
			ot0 = -t;
			ot1 = new Vector2(-d.y, d.x);
		}

		// Add triangle at crease
		int vi = vertices.Count;
		vertices.Add(v0);
		offsets.Add(Vector2.zero);
		vertices.Add(v0);
		offsets.Add(ot0);
		vertices.Add(v0);
		offsets.Add(ot1);
		triangles.Add(vi);
		triangles.Add(vi + 1);
		triangles.Add(vi + 2);
	}

	void AddCrossSegment(List<int> triangles, List<Vector3> vertices, List<Vector2> offsets, Vector2 v0, Vector2 v1)
	{
		// The ±d terms also lengthen the quad past both ends, so a tick grows with thickness in
		// both directions.
		Vector2 d = (v1 - v0).normalized;
		Vector2 t = new Vector2(d.y, -d.x);

		// The four points
		int i = vertices.Count;
		vertices.Add(v0);
		offsets.Add(-d + t);
		vertices.Add(v0);
		offsets.Add(-d - t);
		vertices.Add(v1);
		offsets.Add(d + t);
		vertices.Add(v1);
		offsets.Add(d - t);

		triangles.Add(i);
		triangles.Add(i + 1);
		triangles.Add(i + 2);
		triangles.Add(i + 2);
		triangles.Add(i + 1);
		triangles.Add(i + 3);
	}

	/// <summary>
	/// Places a tick across the line every stepSize units from remainder onward, each reaching
	/// crossSize to either side. remainder carries the spacing across segments: remainder 5 on a
	/// segment of length 23 puts ticks at 5 and 15 and leaves 2 for the next segment.
	/// </summary>
	void AddCross(List<int> triangles, List<Vector3> vertices, List<Vector2> offsets, Vector2 v0, Vector2 v1, Vector2 d, ref float remainder)
	{
		float length = (v1 - v0).magnitude;
		Vector2 t = new Vector2(-d.y, d.x);

		float position;
		for (position = remainder; position < length; position += stepSize) {
			Vector2 center = v0 + d * position;
			AddCrossSegment(triangles, vertices, offsets, center - t * crossSize, center + t * crossSize);
		}

		remainder = position - length;
	}

	// Generates a solid line following the graph edges
	void CreateLines(List<int> triangles, List<Vector3> vertices, List<Vector2> offsets, Map.Graph graph)
	{
		// A way's mid points are the contiguous positions firstMidPointIndex..lastMidPointIndex,
		// and an empty range (first > last) means one node-to-node segment. With k mid points
		// there are k+1 segments and a joint at each mid point; the ends at nodes are filled later
		// by Setup.
		foreach (Map.Way way in graph.ways) {
			Vector2 p0 = graph.positions[way.node0Index];
			
			if (way.firstMidPointIndex <= way.lastMidPointIndex) {
				// When there are mid points
				Vector2 p1 = graph.positions[way.firstMidPointIndex];
				Vector2 d0 = AddLineSegment(triangles, vertices, offsets, p0, p1);
				p0 = p1;
				for (int path_index = way.firstMidPointIndex + 1; path_index <= way.lastMidPointIndex; path_index++) {
					p1 = graph.positions[path_index];
					Vector2 d1 = AddLineSegment(triangles, vertices, offsets, p0, p1);
					AddJoint(triangles, vertices, offsets, d0, d1, p0);
					p0 = p1;
					d0 = d1;
				}
				p1 = graph.positions[way.node1Index];
				Vector2 d2 = AddLineSegment(triangles, vertices, offsets, p0, p1);
				AddJoint(triangles, vertices, offsets, d0, d2, p0);
			} else {
				// No mid points
				Vector2 p1 = graph.positions[way.node1Index];
				AddLineSegment(triangles, vertices, offsets, p0, p1);
			}
		}

	}

	void CreateLinesWithCross(List<int> triangles, List<Vector3> vertices, List<Vector2> offsets, Map.Graph graph)
	{
		foreach (Map.Way way in graph.ways) {
			Vector2 p0 = graph.positions[way.node0Index];
			// Reset for every way, so the first tick of each way sits 5 units from node0 and the
			// spacing then runs on across its bends.
			float remainder = 5f;
			
			if (way.firstMidPointIndex <= way.lastMidPointIndex) {
				// When there are mid points
				Vector2 p1 = graph.positions[way.firstMidPointIndex];
				Vector2 d0 = AddLineSegment(triangles, vertices, offsets, p0, p1);
				AddCross(triangles, vertices, offsets, p0, p1, d0, ref remainder);
				p0 = p1;
				for (int path_index = way.firstMidPointIndex + 1; path_index <= way.lastMidPointIndex; path_index++) {
					p1 = graph.positions[path_index];
					Vector2 d1 = AddLineSegment(triangles, vertices, offsets, p0, p1);
					AddJoint(triangles, vertices, offsets, d0, d1, p0);
					AddCross(triangles, vertices, offsets, p0, p1, d1, ref remainder);
					p0 = p1;
					d0 = d1;
				}
				p1 = graph.positions[way.node1Index];
				Vector2 d2 = AddLineSegment(triangles, vertices, offsets, p0, p1);
				AddJoint(triangles, vertices, offsets, d0, d2, p0);
				AddCross(triangles, vertices, offsets, p0, p1, d2, ref remainder);
			} else {
				// No mid points
				Vector2 p1 = graph.positions[way.node1Index];
				Vector2 d = AddLineSegment(triangles, vertices, offsets, p0, p1);
				AddCross(triangles, vertices, offsets, p0, p1, d, ref remainder);
			}
		}
	}

	public void Setup(Map.Graph graph, bool cross)
	{
		List<int> triangles = new List<int>();
		List<Vector3> vertices = new List<Vector3>();
		List<Vector2> offsets = new List<Vector2>();

		if (cross) {
			CreateLinesWithCross(triangles, vertices, offsets, graph);
		} else {
			CreateLines(triangles, vertices, offsets, graph);
		}

		// For each node add a small triangle using the directions to the neighbours
		// as edge directions of the triangle

		// First fill the direction lists
		List<Vector2> directions = new List<Vector2>();
		
		// Node positions share the positions array with mid points, at the node's own index.
		for (uint ni = 0; ni < graph.nodes.Length; ni++) {
			Map.Node node = graph.nodes[ni];

			int n = node.lastNeighbourIndex - node.firstNeighbourIndex + 1;
			Vector2 nodePos = graph.positions[ni];

			if (n >= 2) {
				for (int i = node.firstNeighbourIndex; i <= node.lastNeighbourIndex; i++) {
					Map.Way way = graph.ways[graph.neighbours[i].wayIndex];
					Vector2 targetPos;
					// The direction points at the next point along the way, away from this node:
					// the nearest mid point at that end, or the other node when the way has no mid
					// points.
					if (ni == way.node0Index) {
						if (way.firstMidPointIndex <= way.lastMidPointIndex) {
							targetPos = graph.positions[way.firstMidPointIndex];
						} else {
							targetPos = graph.positions[way.node1Index];
						}
					} else {
						if (way.firstMidPointIndex <= way.lastMidPointIndex) {
							targetPos = graph.positions[way.lastMidPointIndex];
						} else {
							targetPos = graph.positions[way.node0Index];
						}
					}
					directions.Add((targetPos - nodePos).normalized);
				}

				// Find the directions that have the largest angle between each other
				// by minimizing the dot product
				float md = stepSize;
				Vector2 sd = new Vector2(1f, 0f);
				Vector2 td = new Vector2(1f, 0f);
				for (int i = 0; i < directions.Count; i++) {
					for (int j = i + 1; j < directions.Count; j++) {
						float d = Vector2.Dot(directions[i], directions[j]);
						if (d < md) {
							md = d;
							sd = directions[i];
							td = directions[j];
						}
					}
				}
				// These are the right perpendicular of one direction and the left of the other;
				// the triangle with these offsets covers the outside of the corner between the two
				// most opposed ways.
				Vector2 d0 = new Vector2(sd.y, -sd.x);
				Vector2 d1 = new Vector2(-td.y, td.x);

				// To avoid self-overlapping triangles make sure that d0 is
				// oriented towards TL and d1 towards BR.
				if (Vector2.Dot(sd, d1) > 0) {
					Vector2 t = d0;
					d0 = -d1;
					d1 = -t;
				}

				int i0 = vertices.Count;
				vertices.Add(nodePos);
				offsets.Add(Vector2.zero);
				vertices.Add(nodePos);
				offsets.Add(d0);
				vertices.Add(nodePos);
				offsets.Add(d1);
				triangles.Add(i0);
				triangles.Add(i0 + 1);
				triangles.Add(i0 + 2);

				// Cleared only here, because directions are collected only for nodes with two or
				// more ways.
				directions.Clear();

			} else if (n == 1) {
				// If there is only one way, make it a straight continuation
				Map.Way way = graph.ways[graph.neighbours[node.firstNeighbourIndex].wayIndex];
				Vector2 targetPos;
				if (ni == way.node0Index) {
					if (way.firstMidPointIndex <= way.lastMidPointIndex) {
						targetPos = graph.positions[way.firstMidPointIndex];
					} else {
						targetPos = graph.positions[way.node1Index];
					}
				} else {
					if (way.firstMidPointIndex <= way.lastMidPointIndex) {
						targetPos = graph.positions[way.lastMidPointIndex];
					} else {
						targetPos = graph.positions[way.node0Index];
					}
				}
				Vector2 d = (targetPos - nodePos).normalized;

				// The quad reaches from the node back one offset unit opposite the way, so a dead
				// end is squared off past the node instead of stopping flush.
				Vector2 t = nodePos;
				Vector2 x = new Vector2(d.y, -d.x);
				int i0 = vertices.Count;
				vertices.Add(t);
				offsets.Add(x - d);
				vertices.Add(t);
				offsets.Add(-x - d);
				vertices.Add(t);
				offsets.Add(x);
				vertices.Add(t);
				offsets.Add(-x);
				triangles.Add(i0);
				triangles.Add(i0 + 1);
				triangles.Add(i0 + 2);
				triangles.Add(i0 + 2);
				triangles.Add(i0 + 1);
				triangles.Add(i0 + 3);
			}

		}

		InitMesh(triangles, vertices, offsets);
	}

	/// <summary>
	/// Needs at least two points. Joints fill each interior bend, and the two ends get no caps.
	/// </summary>
	public void Setup(List<Vector2> path)
	{
		List<int> triangles = new List<int>();
		List<Vector3> vertices = new List<Vector3>();
		List<Vector2> offsets = new List<Vector2>();

		Vector2 p0 = path[0];
		Vector2 p1 = path[1];
		Vector2 d = AddLineSegment(triangles, vertices, offsets, p0, p1);
		p0 = p1;
		for (int i = 2; i < path.Count; i++) {
			p1 = path[i];
			Vector2 dn = AddLineSegment(triangles, vertices, offsets, p0, p1);
			AddJoint(triangles, vertices, offsets, d, dn, p0);
			p0 = p1;
			d = dn;
		}

		InitMesh(triangles, vertices, offsets);
	}

	public void SetupDashed(List<Vector2> path)
	{
		List<int> triangles = new List<int>();
		List<Vector3> vertices = new List<Vector3>();
		List<Vector2> offsets = new List<Vector2>();

		Vector2 p0 = path[0];
		Vector2 p1 = path[1];
		float remainder = 0;
		AddDashedLineSegment(triangles, vertices, offsets, p0, p1, ref remainder);
		p0 = p1;
		for (int i = 2; i < path.Count; i++) {
			p1 = path[i];
			// Resetting for every segment restarts the dash pattern at each point, and the carried
			// remainder is discarded.
			remainder = 0;
			AddDashedLineSegment(triangles, vertices, offsets, p0, p1, ref remainder);
			p0 = p1;
		}

		InitMesh(triangles, vertices, offsets);
	}
	
	public void SetupWithCross(List<Vector2> path)
	{
		List<int> triangles = new List<int>();
		List<Vector3> vertices = new List<Vector3>();
		List<Vector2> offsets = new List<Vector2>();

		Vector2 p0 = path[0];
		Vector2 p1 = path[1];
		Vector2 d = AddLineSegment(triangles, vertices, offsets, p0, p1);
		// Carried through all segments so that tick spacing stays even across bends; the first
		// tick sits 5 units from the start.
		float remainder = 5f;
		AddCross(triangles, vertices, offsets, p0, p1, d, ref remainder);
		p0 = p1;
		for (int i = 2; i < path.Count; i++) {
			p1 = path[i];
			Vector2 dn = AddLineSegment(triangles, vertices, offsets, p0, p1);
			AddJoint(triangles, vertices, offsets, d, dn, p0);
			AddCross(triangles, vertices, offsets, p0, p1, dn, ref remainder);
			p0 = p1;
			d = dn;
		}

		InitMesh(triangles, vertices, offsets);
	}

	void InitMesh(List<int> triangles, List<Vector3> vertices, List<Vector2> offsets)
	{
		Mesh mesh = GetComponent<MeshFilter>().mesh;
		// Clearing first lets a mesh with fewer vertices be assigned while the old triangle list
		// would still index past them.
		mesh.Clear();
		mesh.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;
		mesh.vertices = vertices.ToArray();
		mesh.uv = offsets.ToArray();
		mesh.triangles = triangles.ToArray();
		// Read only once, so later Setups keep the first-read thicknesses as the unscaled base.
		if (material == null) {
			material = GetComponent<MeshRenderer>().material;
			originalThickness = material.GetFloat("_Thickness");
			originalOutlineThickness = material.GetFloat("_OutlineThickness");
		}
		// Vertices lie on the centrelines, so the bounds leave out the width added through the
		// offsets.
		mesh.RecalculateBounds();
	}
}
