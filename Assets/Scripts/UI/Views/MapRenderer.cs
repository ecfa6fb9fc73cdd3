/*
 * Sets up the map's views in one call: the road and rail renderers from the Map data, the land
 * mesh loaded from world.land in streaming assets and shifted by the negated map offset, and the
 * border lines.
 */
using System.IO;
using UnityEngine;

public class MapRenderer : MonoBehaviour
{
    [SerializeField] private LandMesh landMesh;
    [SerializeField] private WayRenderer roadRenderer;
    [SerializeField] private WayRenderer railRenderer;
    [SerializeField] private SimpleLineRenderer borderRenderer;

    /// <summary>
    /// init map
    /// </summary>
    public void Init()
    {
		roadRenderer.Setup(Map.roads, false);
        railRenderer.Setup(Map.rails, true);

        landMesh.Load(Path.Combine(Application.streamingAssetsPath, "world.land"));
        landMesh.transform.Translate(-Map.offset);

        borderRenderer.Setup();
    }

    public void SetScale(float s)
    {
		if (borderRenderer != null)
		{
			// Border width scales linearly with s, so s of 600 gives a multiplier of 2.
			borderRenderer.LineWidthMultiplier = s / 300;
		}
    }
}
