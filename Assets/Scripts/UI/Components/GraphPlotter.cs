/*
 * Draws a polyline as a UI mesh from points given as fractions of the rect. OnPopulateMesh scales
 * each point to the rect and shifts it by the pivot. Setup turns each consecutive pair into a quad
 * of two triangles and fills the outer side of each bend with one triangle, and the list goes to
 * Unity as a triangle stream. Regenerate marks the vertices dirty to force a rebuild.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class GraphPlotter: MaskableGraphic
{
    public float LineThickness = 2f;
    public Color32 Color = new Color32(255, 255, 255, 255);
    public Vector2[] Points;
    private bool visible = true;

    public override Texture mainTexture { get { return s_WhiteTexture; } }

    override protected void Start(){
        UpdateVisibility();
    }

    public void Regenerate() {
        SetVerticesDirty();
    }

    protected override void OnPopulateMesh(VertexHelper vbo)
    {
        if (Points == null || Points.Length < 2) return;

        var dimensions = new Vector2(rectTransform.rect.width, rectTransform.rect.height);
        var pivotOffset = new Vector2(-rectTransform.pivot.x * rectTransform.rect.width, -rectTransform.pivot.y * rectTransform.rect.height);
        var positions = new Vector2[Points.Length];
        for (int i = 0, n = Points.Length; i < n; i++) {
            // With a 200×100 rect and pivot (0.5, 0.5), point (1, 0) becomes (200, 0) + (-100,
            // -50) = (100, -50), the bottom-right corner.
            positions[i] = Points[i] * dimensions + pivotOffset; // Scale according to rect transform size
        }
        vbo.AddUIVertexTriangleStream(Setup(positions));
    }

    public List<UIVertex> Setup(Vector2[] points){
        List<UIVertex> vertices = new List<UIVertex>();

        Color32 color32 = Color;

        Vector2 p0 = points[0];
        Vector2 p1 = points[1];

        // The first segment is added alone so that each later one has a previous direction to
        // build its joint from.
        Vector2 prevD = AddLineSegment(vertices, p0, p1, color32);
        p0 = p1;
        for (int i = 2; i < points.Length; ++i) {
            p1 = points[i];
            Vector2 d = AddLineSegment(vertices, p0, p1, color32);
            AddJoint    (vertices, prevD, d, p0, color32);
            p0 = p1;
            prevD = d;
        }

        UpdateVisibility();
        return vertices;
    }

    private void AddJoint(List<UIVertex> vertices, Vector2 prevD, Vector2 d, Vector2 p, Color32 color)
    {
        Vector2 offset0;
        Vector2 offset1;

        // n is the previous segment's right normal, the side AddLineSegment offsets with +; a
        // negative dot means the line turns away from that side, so the gap opens there.
        Vector2 n = new Vector2(prevD.y, -prevD.x);
        if (Vector2.Dot(d, n) < 0f) {
            offset0 = new Vector2(d.y, -d.x);
            offset1 = n;
        } else {
            offset0 = -n;
            offset1 = new Vector2(-d.y, d.x);
        }

        UIVertex v = new UIVertex();
        v.color = color;
        v.position = p;
        vertices.Add(v);
        v.position = p + offset0 * LineThickness;
        vertices.Add(v);
        v.position = p + offset1 * LineThickness;
        vertices.Add(v);
    }

    private Vector2 AddLineSegment(List<UIVertex> vertices, Vector2 p0, Vector2 p1, Color32 color)
    {
        Vector2 d = (p1-p0).normalized;
        // d is unit length, so the quad spans LineThickness on each side of the line, 2 ×
        // LineThickness in all.
        Vector2 offset = new Vector2(d.y, -d.x) * LineThickness;

        UIVertex v0 = new UIVertex();
        UIVertex v1 = new UIVertex();
        UIVertex v2 = new UIVertex();
        UIVertex v3 = new UIVertex();
        v0.color = color;
        v1.color = color;
        v2.color = color;
        v3.color = color;

        v0.position = p0 + offset;
        v1.position = p0 - offset;
        v2.position = p1 + offset;
        v3.position = p1 - offset;

        vertices.Add(v0); vertices.Add(v1); vertices.Add(v2); vertices.Add(v1); vertices.Add(v2); vertices.Add(v3); // 四角形
        return d;
    }

    public void SetVisible(bool visible){
        this.visible = visible;
        UpdateVisibility();
    }

    public void UpdateVisibility(){
        gameObject.SetActive(visible);
        // Culling with fewer than two points hides an empty graph without deactivating the object.
        canvasRenderer.cull = Points.Length < 2;
    }

    void Update () {
        UpdateVisibility();
    }
}
