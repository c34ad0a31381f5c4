/*
 * Builds one flat mesh for a level's board: a 0.64-unit quad for each enabled cell, centred on the
 * object's origin. The quads are textured from the area texture and sorted one step under
 * UnderGround. Create rebuilds the whole mesh on each call.
 */
using System.Collections.Generic;
using Match3;
using UnityEngine;
using UnityEngine.Rendering;

/// <summary>
/// The visible ground of the board: one quad under every enabled cell, textured with the first
/// tile of LevelMain.AreaTexture and drawn below every element layer.
/// </summary>
[RequireComponent(typeof(MeshRenderer))]
[RequireComponent(typeof(MeshFilter))]
public class Area : MonoBehaviour
{
    private const float CellSize = 0.64f;

    public void Create(MatchLevel level)
    {
        var filter = gameObject.GetComponent<MeshFilter>();
        var meshrender = gameObject.GetComponent<MeshRenderer>();

        meshrender.shadowCastingMode = ShadowCastingMode.Off;
        meshrender.receiveShadows = false;
        meshrender.material = new Material(Shader.Find("Unlit/Transparent"));
        meshrender.material.mainTexture = SingletonBehaviour<GameGlobals>.Instance.LevelMain.AreaTexture;
        meshrender.sortingOrder = (int)FieldLayersType.UnderGround - 1;

        var varray = new List<Vector3>();
        var narray = new List<Vector3>();
        var tarray = new List<Vector2>();
        var iarray = new List<int>();
        var half = CellSize * 0.5f;

        for (var i = 0; i < level.LevelHeight; i++)
        {
            for (var j = 0; j < level.LevelWidth; j++)
            {
                // Row 0 is the top of the board while world y grows upward, as in StencilArea.
                if (!level.CellEnabled(j, level.LevelHeight - i - 1))
                    continue;

                // Centres the grid on the origin: with LevelWidth 8, j = 0 gives (0 - 4) * 0.64 +
                // 0.32 = -2.24 and j = 7 gives 2.24.
                var position = new Vector3((j - level.LevelWidth * 0.5f) * CellSize + half,
                    (i - level.LevelHeight * 0.5f) * CellSize + half, 0f);

                // Index of this quad's first vertex, used by the triangles below.
                var index = varray.Count;
                varray.Add(position + new Vector3(half, half, 0f));
                varray.Add(position + new Vector3(half, -half, 0f));
                varray.Add(position + new Vector3(-half, half, 0f));
                varray.Add(position + new Vector3(-half, -half, 0f));
                narray.AddRange(new[] { Vector3.forward, Vector3.forward, Vector3.forward, Vector3.forward });
                tarray.Add(new Vector2(0.248f, 1f));
                tarray.Add(new Vector2(0.248f, 0f));
                tarray.Add(new Vector2(0f, 1f));
                tarray.Add(new Vector2(0f, 0f));
                // Two triangles per quad over top-right, bottom-right, top-left and bottom-left:
                // (0, 1, 2) and (2, 1, 3).
                iarray.AddRange(new[] { index, index + 1, index + 2, index + 2, index + 1, index + 3 });
            }
        }

        var mesh = filter.mesh;
        // Clearing first drops the old vertices and indices, so a rebuild with fewer cells does
        // not leave indices pointing past the new vertex array.
        mesh.Clear();
        mesh.vertices = varray.ToArray();
        mesh.normals = narray.ToArray();
        mesh.uv = tarray.ToArray();
        mesh.SetIndices(iarray.ToArray(), MeshTopology.Triangles, 0);
    }
}
