/*
 * Draws one country as a flat mesh whose visibility and material follow a set of boolean flags.
 * Init builds the mesh and the collider from the country's outline data once. After that, every
 * flag setter stores its value and calls UpdateHighlights, which either picks a single material by
 * fixed priority or hides the mesh. Because each setter re-evaluates all the flags, the order in
 * which callers set them does not change the result.
 */
using UnityEngine;
using UnityEngine.Rendering;

[RequireComponent(typeof(MeshFilter))]
public class CountryView : MonoBehaviour
{
    public Country Country { get; private set; }

    [SerializeField]
    private MeshFilter meshFilter;
    [SerializeField]
    private MeshRenderer meshRenderer;
    [SerializeField]
    private Material unlockedMaterial;
    [SerializeField]
    private Material highlightedMaterial;
    [SerializeField]
    private Material highlightOwnedMaterial;
    [SerializeField]
    private Material highlightBlockedMaterial;
    [SerializeField]
    private Material selectedMaterial;

    private Mesh mesh;
    private bool unlocked;
    private bool highlighted;
    private bool highlighted2;
    private bool highlightOwned;
    private bool highlightBlocked;
    private bool selected;

    /// <summary>
    /// Must run before any flag setter, since UpdateHighlights assigns the mesh built here.
    /// Vertices are placed at z = 9. The index format switches to 32-bit once the index count
    /// reaches 65536.
    /// </summary>
    public void Init(Country country)
    {
        Country = country;
        name = country.Name;

        Vector2[] vertices = country.Vertices;
        Vector3[] ve = new Vector3[vertices.Length];
        for (int i = 0; i < vertices.Length; i++)
        {
            ve[i].x = vertices[i].x;
            ve[i].y = vertices[i].y;
            ve[i].z = 9;
        }

        mesh = new Mesh();
        mesh.Clear();
        if (country.Indices.Length < 65536)
        {
            mesh.indexFormat = IndexFormat.UInt16;
        }
        else
        {
            mesh.indexFormat = IndexFormat.UInt32;
        }
        mesh.vertices = ve;
        mesh.subMeshCount = 1;
        mesh.SetTriangles(country.Indices, 0, true);
        mesh.Optimize();

        // The collider gets the mesh at once, but the MeshFilter only gets it in UpdateHighlights,
        // so the collider holds the shape before anything is drawn.
        GetComponent<MeshCollider>().sharedMesh = mesh;

        meshRenderer.material = highlightedMaterial;
    }

    public bool Highlighted
    {
        get { return highlighted; }
        set { highlighted = value; UpdateHighlights(); }
    }

    public bool Highlighted2
    {
        get { return highlighted2; }
        set { highlighted2 = value; UpdateHighlights(); }
    }

    public bool HighlightOwned
    {
        get { return highlightOwned; }
        set { highlightOwned = value; UpdateHighlights(); }
    }

    public bool HighlightBlocked
    {
        get { return highlightBlocked; }
        set { highlightBlocked = value; UpdateHighlights(); }
    }

    public bool Selected
    {
        get { return selected; }
        set { selected = value; UpdateHighlights(); }
    }

    public bool Unlocked
    {
        get { return unlocked; }
        set { unlocked = value; UpdateHighlights(); }
    }

    /// <summary>
    /// The unlocked flag splits the choice. When it is set, selected and highlighted are ignored.
    /// When it is clear, the owned, second-highlight and blocked flags are ignored. For example, a
    /// country that is both unlocked and selected still shows the unlocked material.
    /// </summary>
    public void UpdateHighlights()
    {
        if (unlocked)
        {
            if (highlighted2 || highlightOwned)
            {
                meshFilter.mesh = mesh;
                meshRenderer.material = highlightOwnedMaterial;
            }
            else if (highlightBlocked)
            {
                meshFilter.mesh = mesh;
                meshRenderer.material = highlightBlockedMaterial;
            }
            else
            {
                meshFilter.mesh = mesh;
                meshRenderer.material = unlockedMaterial;
            }
        }
        else if (selected)
        {
            meshFilter.mesh = mesh;
            meshRenderer.material = selectedMaterial;
        }
        else if (highlighted)
        {
            meshFilter.mesh = mesh;
            meshRenderer.material = highlightedMaterial;
        }
        else
        {
            // Clearing the mesh rather than the material hides the country, while the collider
            // keeps its shared mesh.
            meshFilter.mesh = null;
        }
    }
}
