using LanvaTor.Client.Builder;
using LanvaTor.Entities;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using UnityEngine;

namespace LanvaTor.Utility
{
    public static class Util
    {
        /// <summary>
        /// Minutes and seconds, e.g. "02:05".
        /// </summary>
        public const string timeFormat = "{0:00}:{1:00}";

        /// <summary>
        /// Builder-only helpers inside map objects carry this tag; a server drops them.
        /// </summary>
        private const string editorOnlyTag = "EditorOnly";

        private const uint fnvOffset = 2166136261;
        private const uint fnvPrime = 16777619;

        /// <summary>
        /// A rotation this close to identity has no usable axis for ToAngleAxis.
        /// </summary>
        public static readonly Quaternion badRotation = Quaternion.identity;

        /// <summary>
        /// Every key code in enum order, keyboard keys first and Mouse0 after them.
        /// </summary>
        public static readonly List<KeyCode> keyCodes = Enum.GetValues(typeof(KeyCode)).Cast<KeyCode>().Distinct().ToList();

        public static readonly Shader outlineShader = Shader.Find("UnlitOutline");
        public static readonly Shader standardShader = Shader.Find("Standard");

        /// <summary>
        /// A prefab's index is a hash of its name, so server, clients and map files agree without
        /// a table. FNV-1a over the characters.
        /// </summary>
        public static int GetPrefabIndex(this string name)
        {
            var hash = fnvOffset;
            foreach (var c in name)
            {
                hash = (hash ^ c) * fnvPrime;
            }
            return unchecked((int)hash);
        }

        public static int GetPrefabIndex(this GameObject gameObject)
        {
            return gameObject.name.GetPrefabIndex();
        }

        /// <summary>
        /// Default value for an empty list.
        /// </summary>
        public static T GetRandom<T>(this IList<T> list)
        {
            if (list.Count == 0)
            {
                return default;
            }
            return list[UnityEngine.Random.Range(0, list.Count)];
        }

        public static string ToStringSafe(this float value)
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }

        public static string ToStringSafe(this int value)
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Text that is not a number reads as 0; a decimal point is always '.'.
        /// </summary>
        public static float TryParseFloat(this string value)
        {
            return float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var result) ? result : 0f;
        }

        public static int TryParseInt(string value)
        {
            return int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var result) ? result : 0;
        }

        /// <summary>
        /// Modulo that stays positive, e.g. -1 mod 20 gives 19.
        /// </summary>
        public static float Mod(this float value, float divisor)
        {
            return (value % divisor + divisor) % divisor;
        }

        /// <summary>
        /// The last length characters, or the whole text when it is shorter.
        /// </summary>
        public static string Right(this string value, int length)
        {
            return value.Length <= length ? value : value.Substring(value.Length - length);
        }

        public static void SetLayer(this GameObject gameObject, int layer)
        {
            foreach (var t in gameObject.GetComponentsInChildren<Transform>(true))
            {
                t.gameObject.layer = layer;
            }
        }

        public static GameObject AddChild(GameObject gameObject, string name)
        {
            var child = new GameObject(name);
            child.transform.SetParent(gameObject.transform, false);
            return child;
        }

        /// <summary>
        /// Adds the builder's icon to an object that has nothing visible to click on.
        /// </summary>
        public static void AddGizmos(GameObject gameObject)
        {
            if (!gameObject.GetComponentInChildren<Renderer>(true))
            {
                gameObject.AddComponent<pb_GizmoIcon>();
            }
        }

        /// <summary>
        /// Drops the builder-only helpers (tagged EditorOnly) below a map object.
        /// </summary>
        public static void DestroyExtras(GameObject go)
        {
            foreach (var t in go.GetComponentsInChildren<Transform>(true))
            {
                if (t != go.transform && t.CompareTag(editorOnlyTag))
                {
                    UnityEngine.Object.Destroy(t.gameObject);
                }
            }
        }

        /// <summary>
        /// Bounds of the object's solid colliders in its own space; empty without colliders.
        /// </summary>
        public static Bounds GetLocalBounds(GameObject gameObject)
        {
            var t = gameObject.transform;
            var bounds = new Bounds();
            var first = true;
            foreach (var collider in gameObject.GetComponentsInChildren<Collider>())
            {
                if (collider.isTrigger)
                {
                    continue;
                }

                var world = collider.bounds;
                var min = world.min;
                var max = world.max;
                for (var corner = 0; corner < 8; corner++)
                {
                    var point = t.InverseTransformPoint(new Vector3(
                        (corner & 1) == 0 ? min.x : max.x,
                        (corner & 2) == 0 ? min.y : max.y,
                        (corner & 4) == 0 ? min.z : max.z));
                    if (first)
                    {
                        bounds = new Bounds(point, Vector3.zero);
                        first = false;
                    }
                    else
                    {
                        bounds.Encapsulate(point);
                    }
                }
            }
            return bounds;
        }

        /// <summary>
        /// Gives each skinned mesh a static copy as the first child of the entity's position, which
        /// shows while the item lies around; the skinned renderer waits for a wearer.
        /// </summary>
        public static void GetMesh(GameObject gameObject)
        {
            var entity = gameObject.GetComponent<ShEntity>();
            var parent = entity ? entity.GetPositionT() : gameObject.transform;
            foreach (var skinned in gameObject.GetComponentsInChildren<SkinnedMeshRenderer>())
            {
                if (!skinned.enabled)
                {
                    continue;
                }

                var mesh = new Mesh();
                skinned.BakeMesh(mesh);
                var display = new GameObject(skinned.name);
                display.transform.SetParent(parent, false);
                display.transform.SetAsFirstSibling();
                display.AddComponent<MeshFilter>().sharedMesh = mesh;
                display.AddComponent<MeshRenderer>().sharedMaterials = skinned.sharedMaterials;
                skinned.enabled = false;
            }
        }

        /// <summary>
        /// Switches every material that uses one of the quality shaders to the chosen one.
        /// </summary>
        public static void ReplaceShader(this Renderer renderer, IList<Shader> shaders, Shader shader)
        {
            foreach (var material in renderer.sharedMaterials)
            {
                if (material && shaders.Contains(material.shader))
                {
                    material.shader = shader;
                }
            }
        }

        /// <summary>
        /// Distance at which the camera's vertical view holds the whole bounding sphere.
        /// </summary>
        public static float CalcMinDistanceToBounds(Camera previewCamera, Bounds bounds)
        {
            var halfAngle = previewCamera.fieldOfView * 0.5f * Mathf.Deg2Rad;
            return bounds.extents.magnitude / Mathf.Sin(halfAngle);
        }

        public static string SnapshotName(GameObject asset)
        {
            return asset.name + Paths.textureExtension;
        }

        public static void CopyToClipboard(string text)
        {
            GUIUtility.systemCopyBuffer = text;
        }

        public static IList CreateList(Type elementType)
        {
            return (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(elementType));
        }

        /// <summary>
        /// LanvaTor.Properties.ShGunProperties gives LanvaTor.Entities.ShGun; null when there is no
        /// such entity script.
        /// </summary>
        public static Type EntityScriptFromProperty(Type propertyType)
        {
            var name = propertyType.Name;
            if (!name.EndsWith(Paths.propertiesSuffix))
            {
                return null;
            }
            return Type.GetType(Paths.entitiesPrefix + name.Substring(0, name.Length - Paths.propertiesSuffix.Length) + Paths.domainSuffix);
        }

        /// <summary>
        /// ShReference gives ShEntity, ClReference ClEntity, SvReference SvEntity.
        /// </summary>
        public static Type EntityScriptFromReference(Type referenceType)
        {
            var name = referenceType.Name;
            if (!name.EndsWith(Paths.referenceSuffix))
            {
                return null;
            }
            return Type.GetType(Paths.entitiesPrefix + name.Substring(0, name.Length - Paths.referenceSuffix.Length) + "Entity" + Paths.domainSuffix);
        }

        /// <summary>
        /// Parabolic sine, within about 0.001 of Mathf.Sin.
        /// </summary>
        public static float FastSin(float t)
        {
            // Wrap into [-PI, PI)
            t = (t + Mathf.PI).Mod(2f * Mathf.PI) - Mathf.PI;
            var y = 4f / Mathf.PI * t - 4f / (Mathf.PI * Mathf.PI) * t * Mathf.Abs(t);
            return 0.225f * (y * Mathf.Abs(y) - y) + y;
        }

        public static float FastCos(float t)
        {
            return FastSin(t + Mathf.PI * 0.5f);
        }

        /// <summary>
        /// Lower-case hex MD5 of the data; names cached map and asset files.
        /// </summary>
        public static string GetChecksum(byte[] data)
        {
            return Convert.ToHexString(MD5.HashData(data)).ToLowerInvariant();
        }

        /// <summary>
        /// The Steam app id from steam_appid.txt beside the game; empty without the file.
        /// </summary>
        public static string GetAppID()
        {
            var path = Paths.AbsolutePath(Paths.appIdFile);
            return File.Exists(path) ? File.ReadAllText(path).Trim() : string.Empty;
        }

        /// <summary>
        /// Adds a random query value so that no cache between here and the web service answers
        /// with an old copy.
        /// </summary>
        public static string RandomURL(string url)
        {
            return url + (url.Contains('?') ? "&" : "?") + "r=" + UnityEngine.Random.Range(0, int.MaxValue).ToString(CultureInfo.InvariantCulture);
        }
    }
}
