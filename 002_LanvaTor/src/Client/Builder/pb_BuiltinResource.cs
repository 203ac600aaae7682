/*
 * Caches builtin assets loaded from Unity's Resources folder in one static dictionary keyed by
 * resource path. LoadResource caches and returns a cloned copy of the loaded asset, while
 * GetResource caches and returns the loaded asset itself. Both methods check the same pool first,
 * so whichever method first loads a path decides which object both of them return for it
 * afterwards.
 */
using System.Collections.Generic;
using UnityEngine;

namespace LanvaTor.Client.Builder
{
	/// <summary>
	/// Convenience methods and paths for getting at builtin Builder resources.
	/// </summary>
	public static class pb_BuiltinResource
	{
		/// <summary>
		/// Shared by both methods. An entry whose object has been destroyed, or whose object is not
		/// of the requested type, fails the lookup and is overwritten by a fresh load.
		/// </summary>
		static readonly Dictionary<string, Object> pool = new Dictionary<string, Object>();

		public const string mat_Lines                  = "Materials/Lines";
		public const string mat_HandleLine             = "Materials/HandleLineMaterial";
		public const string mat_HandleOpaque           = "Materials/HandleSolidMaterial";
		public const string mat_HandleTransparent      = "Materials/HandleTransparentMaterial";
		public const string mat_GizmoDefault           = "Materials/GizmoDefault";
		public const string mat_GizmoRed               = "Materials/GizmoRed";
		public const string icon_FolderIcon            = "Icons/Load";
		public const string icon_EmptyIcon             = "Icons/Circle";
		public const string icon_WhiteTexture          = "Icons/White";

		/// <summary>
		/// Load a GameObject from Builder's protected resources. 
		/// </summary>
		/// <param name="path">A path relative to Resources/, not including extension.</param>
		/// <returns></returns>
		public static T LoadResource<T>(string path) where T : Object
		{
			Object res = null;

			// Unity's overloaded null check makes a destroyed cached object count as missing, so
			// it is loaded again instead of being returned.
			if( pool.TryGetValue(path, out res) && res != null && res is T)
				return (T) res;

			var res_instance = Resources.Load<T>(path);

			if( res_instance == null )
			{
				Debug.LogError("[BLDR] Built-in resource " + path + " not found");
			}
			else
			{
				// Returning a clone means the caller's edits never touch the loaded asset. The
				// clone itself is what gets cached and handed to later callers of either method.
				var instance = Object.Instantiate(res_instance);
				pool[path] = instance;
				return instance;
			}

			// Nothing is cached on failure, so every later call for this path tries the load again
			// and logs again.
			return null;
		}

        public static T GetResource<T>(string path) where T : Object
		{
			Object res = null;

			if( pool.TryGetValue(path, out res) && res != null && res is T)
				return (T) res;

			var res_instance = Resources.Load<T>(path);

			if( res_instance == null )
			{
				Debug.LogError("[BLDR] Built-in resource " + path + " not found");
			}
			else
			{
				pool[path] = res_instance;
				return res_instance;
			}

			return null;
		}
	}
}
