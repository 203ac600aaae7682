/*
 * Adds a Heightmap texture row to the prefab editor, so heightmap objects get it alongside Scale,
 * Position, Rotation and Interior.
 */
using LanvaTor.Prefabs;
using UnityEngine;
using UnityEngine.UI;

namespace LanvaTor.Client.Builder
{
    public class pb_HeightmapEditor : pb_PrefabEditor
    {
        Heightmap _heightmap;

        pb_TypeInspector texture_inspector;

        /// <summary>
        /// Called immediately following GameObject instantiation.
        /// This is called only once when the pb_Inspector is created.
        /// </summary>
        public override void InitializeGUI(GameObject target)
        {
            base.InitializeGUI(target);

            _heightmap = target.GetComponent<Heightmap>();

            texture_inspector = pb_InspectorResolver.GetInspector(typeof(Texture2D));
            texture_inspector.Initialize("Heightmap", mTransform, GetTexture, OnSetTexture);
        }

        object GetTexture()
        {
            return _heightmap.heightmap;
        }

        /// <summary>
        /// The setter does not store the texture itself; it passes it to CreateTerrain. GetTexture
        /// later reads it back from the Heightmap's heightmap field.
        /// </summary>
        void OnSetTexture(object value)
        {
            _heightmap.CreateTerrain((Texture2D)value);
        }
    }
}
