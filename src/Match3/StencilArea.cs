/*
 * Builds one mesh of quads covering every enabled cell of a MatchLevel and renders it with a
 * stencil-writing material that uses the level's area texture. Create walks the grid row by row,
 * and SetupVertices appends four vertices, normals and UVs plus six indices for each enabled cell.
 * _vbIndex is the running vertex count, so each quad's indices point at its own vertices.
 */
using UnityEngine;
using UnityEngine.Rendering;
using System.Collections.Generic;

namespace Match3
{
    /// <summary>
    /// Покраска области уровня трафаретом
    /// </summary>
    [RequireComponent(typeof(MeshRenderer))]
    [RequireComponent(typeof(MeshFilter))]
    public class StencilArea : MonoBehaviour
    {
        private int _vbIndex;
        private const float scaleFactor = 0.64f;

        /// <summary>
        /// Упаковка покрывающего полигона
        /// </summary>
        private void SetupVertices(Vector3 position, bool cellEnabled, ref List<Vector3> varray, ref List<Vector3> narray, ref List<Vector2> tarray, ref List<int> iarray)
        {
            if (!cellEnabled)
            {
                return;
            }

            var step = 0.32f;
            // Disabled cells have already returned, so the offset here is 0.251 and each quad
            // samples u from 0.251 to 0.499 of the texture.
            var offset = !cellEnabled ? 0.0f : 0.251f;

            varray.Add(position + new Vector3(step, step, 0.0f)); 
            narray.Add(Vector3.forward); 
            tarray.Add(new Vector2(offset + 0.248f, 1.0f));

            varray.Add(position + new Vector3(step, -step, 0.0f)); 
            narray.Add(Vector3.forward); 
            tarray.Add(new Vector2(offset + 0.248f, 0.0f));

            varray.Add(position + new Vector3(-step, step, 0.0f));
            narray.Add(Vector3.forward); 
            tarray.Add(new Vector2(offset, 1.0f));

            varray.Add(position + new Vector3(-step, -step, 0.0f)); 
            narray.Add(Vector3.forward); 
            tarray.Add(new Vector2(offset, 0.0f));

            // The triangles (0,1,2) and (2,1,3) share the edge from the bottom-right to the
            // top-left corner; _vbIndex then moves on by 4 for the next cell.
            iarray.Add(_vbIndex);
            iarray.Add(_vbIndex + 1);
            iarray.Add(_vbIndex + 2);
            iarray.Add(_vbIndex + 2);
            iarray.Add(_vbIndex + 1);
            iarray.Add(_vbIndex + 3);
            _vbIndex = _vbIndex + 4;
        }


        public virtual void Create(MatchLevel level)
        {
            var filter = this.gameObject.GetComponent<MeshFilter>();
            var meshrender = this.gameObject.GetComponent<MeshRenderer>();

            meshrender.shadowCastingMode = ShadowCastingMode.Off;
            meshrender.receiveShadows = false;
            meshrender.material = new Material(Shader.Find("Zenrevik/WriteStencil"));
            meshrender.material.mainTexture = SingletonBehaviour<GameGlobals>.Instance.LevelMain.AreaTexture;
            var mesh = filter.mesh;

            var varray = new List<Vector3>();
            var narray = new List<Vector3>();
            var tarray = new List<Vector2>();
            var iarray = new List<int>();
            // Resetting the counter makes indices start at 0, which matches the vertex lists
            // rebuilt below after mesh.Clear.
            _vbIndex = 0;
            var position = new Vector3();

            for (var i = 0; i < level.LevelHeight; i++)
            {
                for (var j = 0; j < level.LevelWidth; j++)
                {
                    // Cells sit 0.64 apart and each quad reaches 0.32 from its centre, so
                    // neighbouring quads touch; with LevelWidth 8, column 0 is centred at (0 - 4)
                    // * 0.64 + 0.32 = -2.24 and spans -2.56 to -1.92.
                    position.x = (j - level.LevelWidth * 0.5f) * scaleFactor + 0.32f;
                    position.y = (i - level.LevelHeight * 0.5f) * scaleFactor + 0.32f;
                    position.z = 0.0f;

                    // Rows are mirrored: i = 0 is the lowest y but reads level row LevelHeight -
                    // 1, so level row 0 is drawn at the top.
                    SetupVertices(position, level.CellEnabled(j, level.LevelHeight - i - 1), ref varray, ref narray, ref tarray, ref iarray);
                }
            }

            mesh.Clear();
            mesh.vertices = varray.ToArray();
            mesh.normals = narray.ToArray();
            mesh.uv = tarray.ToArray();
            mesh.SetIndices(iarray.ToArray(), MeshTopology.Triangles, 0);
        }


    }
}
