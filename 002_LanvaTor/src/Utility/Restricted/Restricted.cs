/*
 * Loads an image file into a new texture named after the file without its extension. Returns null
 * when the file does not exist.
 */
using System.IO;
using UnityEngine;

namespace LanvaTor.Utility.Restricted
{
    public static class Restricted
    {
        public static Texture2D LoadPNG(string filePath)
        {
            Texture2D tex = null;
            if (File.Exists(filePath))
            {
                byte[] fileData = File.ReadAllBytes(filePath);
                tex = new Texture2D(2, 2);
                tex.name = Path.GetFileNameWithoutExtension(filePath);
                tex.LoadImage(fileData);
            }
            return tex;
        }
    }
}
