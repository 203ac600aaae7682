/*
 * Builds a terrain out of a texture by slicing it into 64-pixel square chunks, each made into its
 * own child GameObject with a mesh, renderer and collider. CreateTerrain is the single entry
 * point. It first destroys every existing child along with its mesh. If a texture was given, it
 * then samples the texture's alpha channel as height and rebuilds the chunks. The texture also
 * becomes the shared material's main texture, so every chunk draws from one material.
 */
using LanvaTor.Utility.Parameters;
using System.Collections.Generic;
using UnityEngine;

namespace LanvaTor.Prefabs
{
    public class Heightmap : Serialized
    {
        /// <summary>
        /// Shared by every chunk renderer; CreateTerrain overwrites its main texture.
        /// </summary>
        public Material material;
        /// <summary>
        /// Not saved with the prefab and set only through CreateTerrain; null leaves the object
        /// with no chunks.
        /// </summary>
        [System.NonSerialized]
        public Texture2D heightmap;

        public override Parameters Parameters => new HeightmapParameters(this);

        /// <summary>
        /// Passing null just clears the terrain. A non-null texture must be CPU-readable for
        /// GetPixel to work.
        /// </summary>
        public void CreateTerrain(Texture2D heightmap)
        {
            this.heightmap = heightmap;

            for (int Index = transform.childCount - 1; Index >= 0; Index--)
            {
                // Their meshes were made here, so they go with them.
                MeshFilter chunk = transform.GetChild(Index).GetComponent<MeshFilter>();
                if (chunk) Destroy(chunk.sharedMesh);
                Destroy(transform.GetChild(Index).gameObject);
            }

            if (this.heightmap)
            {
                heightmap.filterMode = FilterMode.Point;
                material.mainTexture = this.heightmap;

                // Integer division drops any leftover strip: a 300-pixel-wide texture gives 4
                // chunks covering 256 pixels, and a texture under 64 pixels gives none.
                int heightMapChunkx = heightmap.width / 64;
                int heightMapChunky = heightmap.height / 64;

                for (int ix = 0; ix < heightMapChunkx; ix++)
                {
                    for (int iy = 0; iy < heightMapChunky; iy++)
                    {
                        List<Vector3> vertices = new List<Vector3>();
                        List<Vector2> uvs = new List<Vector2>();
                        List<int> triangles = new List<int>();

                        // Inclusive bounds give 65 samples per side, so neighbouring chunks share
                        // their edge row and meet without gaps. The 65 × 65 × 2 = 8450 vertices
                        // stay within Unity's default 16-bit index limit.
                        for (int fx = 0; fx <= 64; fx++)
                        {
                            for (int fy = 0; fy <= 64; fy++)
                            {
                                int x = fx + (ix * 64);
                                if (x > heightmap.width)
                                    continue;

                                int y = fy + (iy * 64);
                                if (y > heightmap.height)
                                    continue;

                                Color col = heightmap.GetPixel(x, y);
                                // Height comes only from alpha, so full alpha is 100 units; x and
                                // z are chunk-local pixel steps.
                                Vector3 pos = new Vector3(fx, col.a * 100f, fy);

                                // Each sample is stored twice: the even copy serves the first
                                // triangle of every cell and the odd copy serves the second.
                                vertices.Add(pos);
                                vertices.Add(pos);

                                pos = new Vector2((float)x / (float)heightmap.width, (float)y / (float)heightmap.height);
                                uvs.Add(pos);
                                uvs.Add(pos);

                                // Sample (fx, fy) sits at index 2 × (65 × fx + fy) = 130fx + 2fy.
                                // For fx = fy = 1, the cell's triangles are 132, 130, 0 and 133,
                                // 1, 3.
                                if (fx > 0 && fy > 0)
                                {
                                    triangles.Add((130 * fx) + (2 * fy));
                                    triangles.Add((130 * fx) + (2 * (fy - 1)));
                                    triangles.Add((130 * (fx - 1)) + (2 * (fy - 1)));

                                    triangles.Add((130 * fx) + (2 * fy) + 1);
                                    triangles.Add((130 * (fx - 1)) + (2 * (fy - 1)) + 1);
                                    triangles.Add((130 * (fx - 1)) + (2 * fy) + 1);
                                }
                            }
                        }

                        GameObject terrainObject = new GameObject("TerrainObject");
                        terrainObject.transform.SetParent(transform);
                        // Offsets by half the texture size so the whole terrain is centred on this
                        // object: with width 256, the first chunk starts at x = -128.
                        terrainObject.transform.localPosition = new Vector3((ix * 64) - (heightmap.width * 0.5f), 0, (iy * 64) - (heightmap.height * 0.5f));
                        terrainObject.transform.localScale = Vector3.one;

                        Mesh mesh = new Mesh
                        {
                            name = "TerrainMesh",
                            vertices = vertices.ToArray(),
                            uv = uvs.ToArray(),
                            triangles = triangles.ToArray()
                        };
                        mesh.RecalculateBounds();
                        mesh.RecalculateNormals();
                        mesh.RecalculateTangents();

                        MeshFilter mf = terrainObject.AddComponent<MeshFilter>();
                        mf.sharedMesh = mesh;
                        MeshRenderer mr = terrainObject.AddComponent<MeshRenderer>();
                        mr.sharedMaterial = material;
                        terrainObject.AddComponent<MeshCollider>();
                        terrainObject.isStatic = true;
                    }
                }
            }
        }
    }
}
