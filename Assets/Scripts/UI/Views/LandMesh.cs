/*
 * Builds a two-part land and shore mesh from a binary file and assigns it to the attached
 * MeshFilter. The file holds a type marker, a version no higher than 1, and four counts. After
 * those come the land vertex positions and then the shore vertex positions as x,y float pairs,
 * followed by the land and shore triangle index lists. Land vertices get z 10 and shore vertices z
 * 5, and the two index lists become submeshes 0 and 1.
 */
using System.IO;
using UnityEngine;

[RequireComponent(typeof(MeshFilter))]
public class LandMesh : MonoBehaviour
{
    public void Load(string filename)
    {
        FileStream strm = File.Open(filename, FileMode.Open, FileAccess.Read);
        BinaryReader rdr = new BinaryReader(strm);

        // ensure the file type is "land"
        if (rdr.ReadUInt32() != 1684955500)
        {
            throw new IOException("Wrong file type");
        }

        // check the version
        if (rdr.ReadUInt32() > 1)
        {
            throw new IOException("Unsupported version");
        }

        int numLand = rdr.ReadInt32();
        int numShore = rdr.ReadInt32();
        int numTrisLand = rdr.ReadInt32();
        int numTrisShore = rdr.ReadInt32();
        int numTotalVerts = numLand + numShore;
        Vector3[] vertices = new Vector3[numTotalVerts];

        // read in land geometry
        for (int i = 0; i < numLand; ++i)
        {
            vertices[i].x = rdr.ReadSingle();
            vertices[i].y = rdr.ReadSingle();
            vertices[i].z = 10;
        }
        // read in shore geometry
        for (int i = numLand; i < numTotalVerts; ++i)
        {
            vertices[i].x = rdr.ReadSingle();
            vertices[i].y = rdr.ReadSingle();
            vertices[i].z = 5;
        }

        // read index arrays
        var triLand = new int[numTrisLand];
        var triShore = new int[numTrisShore];
        for (uint i = 0; i < numTrisLand; ++i)
            triLand[i] = rdr.ReadInt32();
        for (uint i = 0; i < numTrisShore; ++i)
            triShore[i] = rdr.ReadInt32();

        Mesh mesh = GetComponent<MeshFilter>().mesh;

        // 32-bit indices allow the mesh to hold more than 65535 vertices.
        mesh.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;
        mesh.vertices = vertices;
        mesh.subMeshCount = 2;
        mesh.SetTriangles(triLand, 0);
        // A base vertex of numLand makes shore indices relative to the first shore vertex. For
        // example, with 100 land vertices, shore index 3 refers to vertex 103.
        mesh.SetTriangles(triShore, 1, true, numLand);

        strm.Close();
    }
}
