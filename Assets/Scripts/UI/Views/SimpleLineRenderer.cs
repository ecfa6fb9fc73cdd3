/*
 * Builds one mesh of flat line quads along every border part, reading points from Map's static
 * border arrays. Setup fills the mesh, then takes the renderer's material and its base _Thickness,
 * which LineWidthMultiplier scales from then on.
 */
using UnityEngine;

using System.Collections.Generic;

[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
public class SimpleLineRenderer: MonoBehaviour
{
	private float lineWidthMultiplier = 1.0f;
	public float LineWidthMultiplier
	{
		get {
			return lineWidthMultiplier;
		}

		set {
			lineWidthMultiplier = value;
			// Before Setup there is no material, so the value is only stored, and Setup applies
			// it.
			if (material) {
				material.SetFloat("_Thickness", originalThickness * lineWidthMultiplier);
			}
		}
	}

	private float originalThickness;
	private Material material;

	// Add a quad for a line segment from v0 to v1
	// Returns the normalized direction vector from v0 to v1
	Vector2 AddLineSegment(List<int> triangles, List<Vector3> vertices, List<Vector2> offsets, Vector2 v0, Vector2 v1, Color color)
	{
		// t is d turned a quarter clockwise, so d (1,0) gives t (0,-1). Both vertices at each end
		// share a position and differ only in the ±t offset stored as UV, so the quad's width
		// comes from the material, not from the vertex positions.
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

	public void Setup()
	{
		List<int> triangles = new List<int>();
		List<Vector3> vertices = new List<Vector3>();
		List<Vector2> offsets = new List<Vector2>();

		foreach (Map.BorderPart borderPart in Map.borderParts) {
			Vector2 p0 = Map.borderPoints[borderPart.firstPointIndex];

			Color color = new Color();
			color.r = Random.Range(0.0f, 1.0f);
			color.g = Random.Range(0.0f, 1.0f);
			color.b = Random.Range(0.0f, 1.0f);
			color.a = 1.0f;

			// Point indices are an inclusive range: a part spanning 4 to 7 yields three segments,
			// 4-5, 5-6 and 6-7.
			for(int path_index = borderPart.firstPointIndex+1; path_index <= borderPart.lastPointIndex; path_index++) {
				Vector2 p1 = Map.borderPoints[path_index];

				AddLineSegment(triangles, vertices, offsets, p0, p1, color);
				p0 = p1;
			}
		}

		Mesh mesh = GetComponent<MeshFilter>().mesh;
		// 32-bit indices let the mesh exceed 65535 vertices, at four vertices per segment.
		mesh.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;
		mesh.vertices = vertices.ToArray();
		mesh.uv = offsets.ToArray();
        	mesh.triangles = triangles.ToArray();

		material = GetComponent<MeshRenderer>().material;
		originalThickness = material.GetFloat("_Thickness");
		if (lineWidthMultiplier != 1.0f) {
			material.SetFloat("_Thickness", originalThickness * lineWidthMultiplier);
		}
	}
}
