/*
 * Keeps the loaded map as child objects of this singleton: each direct child is an interior, and
 * each interior's children are the placed objects. Levels are stored as text with one JSON line
 * per object. SaveLevel writes that text. LoadLevel reads it, mapping each line's index through
 * prefabCollection to either a built-in resource path or a custom object loaded from an
 * AssetBundle. MapLoaded must run after objects are placed, so that physics regions are sized and
 * the queued childActionPairs can find their targets. Custom bundles are instantiated under
 * customObjectsT and registered in the same index-keyed dictionaries as built-in entities, and
 * ClearCustomAssets removes them from those dictionaries. FixedUpdate advances a shared clock that
 * drives the day, weather and traffic-light phases.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using LanvaTor.Entities;
using LanvaTor.Utility;
using LanvaTor.Utility.Callbacks;
using LanvaTor.Utility.ResourceDB;
using LanvaTor.Required;
using LanvaTor.Properties;
using LanvaTor.Utility.Parameters;
using LanvaTor.Prefabs;
using LanvaTor.Steam;

namespace LanvaTor.Managers
{
	public class SceneManager : MonoBehaviourSingleton<SceneManager>
	{
		// Settings
		private const BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;

		[NonSerialized] public List<Place> places = new List<Place>();

		// Asset & Prefab Collections
		public Dictionary<int, GameObject> customObjects = new Dictionary<int, GameObject>();
		/// <summary>
		/// Maps a prefab index to a load path. Built-in entries hold ResourceDB paths; custom
		/// entries hold customFolder plus the separator plus the asset name, which is how GetPrefab
		/// tells the two apart.
		/// </summary>
		public Dictionary<int, string> prefabCollection = new Dictionary<int, string>();
		/// <summary>
		/// Filled from ResourceDB in Awake and extended by LoadAssetBundle; ClearCustomAssets
		/// removes the custom indices again.
		/// </summary>
		public Dictionary<int, ShEntity> entityCollection = new Dictionary<int, ShEntity>();
		/// <summary>
		/// Subset of entityCollection holding only the ShFurniture entries, kept under the same
		/// indices.
		/// </summary>
		public Dictionary<int, ShFurniture> furnitureCollection = new Dictionary<int, ShFurniture>();

		// Serialize Child Actions
		[NonSerialized] public List<ChildIndexActionPair> childActionPairs = new List<ChildIndexActionPair>();

		//Custom Asset Files
		public Dictionary<string, AssetData> assetFiles = new Dictionary<string, AssetData>();

		// Map Data
		[NonSerialized] public float time;
		/// <summary>
		/// Also the sibling index of the active child under mTransform.
		/// </summary>
		[NonSerialized] public int currentInterior;
		/// <summary>
		/// Recomputed in MapLoaded from the mesh renderers in the current interior only.
		/// </summary>
		[NonSerialized] public Bounds bounds;
		/// <summary>
		/// Cached in Awake. Its direct children are the interiors, in interior order.
		/// </summary>
		[NonSerialized] public Transform mTransform;
		private event MyCallback OnInteriorChanged;
		private event MyCallback<GameObject> OnObjectInstantiated;
		/// <summary>
		/// Parent of every instantiated custom asset. ClearCustomAssets destroys all of its
		/// children.
		/// </summary>
		[SerializeField] private Transform customObjectsT;

		// Weather
		[NonSerialized] public float dayFraction;			// 1 is a full rotation of a day
		[NonSerialized] public float weatherFraction;		// Value of perlin noise
		[NonSerialized] public Color skyColor;
		[NonSerialized] public Color cloudColor;
		[NonSerialized] public Color waterColor;
		[NonSerialized] public bool defaultEnvironment = true;
		[NonSerialized] public float dayLength = defaultDayLength;
		[NonSerialized] public float waterMinZ = -6;
		[NonSerialized] public float waterMaxZ = 5;

		// Map Download
		[NonSerialized] public const float defaultDayLength = 1440f;
		/// <summary>
		/// Filled by MapCacheCheck when a cached map file is found.
		/// </summary>
		[NonSerialized] public byte[] mapData;
		/// <summary>
		/// Used as the file name of the map in the cache folder, so it must be set before
		/// GetMapCachePath or MapCacheCheck is called.
		/// </summary>
		[NonSerialized] public string mapHash;
		/// <summary>
		/// One flag per assetFiles entry: 1 if the bundle loaded from cache, 0 otherwise. Filled by
		/// AssetCacheCheck.
		/// </summary>
		[NonSerialized] public byte[] assetCacheExists;
		[NonSerialized] public bool mapCacheExists;

		// BLDR
		[NonSerialized] public float lastSaveTime;

		/// <summary>
		/// Loads a level file from disk. A missing file is logged and nothing is loaded; otherwise
		/// each line of the file becomes one object in LoadLevel.
		/// </summary>
		public void ReadLevel(string path)
		{
			if (!File.Exists(path))
			{
				Debug.LogError("[BLDR] File path does not exist: " + path);
				return;
			}

			MonoBehaviourSingleton<SceneManager>.Instance.LoadLevel(File.ReadAllLines(path));
		}

		/// <summary>
		/// Write errors are logged rather than rethrown. lastSaveTime is still updated after a
		/// failed write.
		/// </summary>
		public void SaveFile(string path)
		{
            try
            {
				File.WriteAllText(path, MonoBehaviourSingleton<SceneManager>.Instance.SaveLevel());
			}
			catch (Exception e)
            {
				Debug.LogError("[BLDR] Failed writing level: " + e);
            }

			lastSaveTime = Time.time;
		}

		/// <summary>
		/// time keeps accumulating even when defaultEnvironment is off; only the derived weather
		/// and day fractions stop updating.
		/// </summary>
		private void FixedUpdate()
		{
			time += Time.fixedDeltaTime;
			if (defaultEnvironment)
			{
				// Samples Perlin noise along one axis, so the weather value drifts slowly and
				// smoothly as time grows.
				weatherFraction = Mathf.PerlinNoise(time * .0015f, 0);
				// dayFraction is the position within the current day as a fraction of dayLength.
				// For example, with dayLength 1440, a cycle position of 720 gives 0.5.
				dayFraction = (time.Mod(dayLength)) / dayLength;
			}
		}

		/// <summary>
		/// Two crossing directions share a 20-unit cycle so that they are never green together. For
		/// true: above 10 is green, above 9 up to 10 is yellow, otherwise red. For false: below 10
		/// is green, below 19 is red, otherwise yellow. At cycleTime 9.5, true gives 1 and false
		/// gives 0; at 19.5, true gives 0 and false gives 1.
		/// </summary>
		public int GetIntersectionColor(bool direction)
		{
			var cycleTime = time.Mod(20);
			if (direction)
			{
				if (cycleTime > 10)
				{
					return 0; // Green
				}
				else if (cycleTime > 9)
				{
					return 1; // Yellow
				}
				else
				{
					return 2; // Red
				}
			}
			else
			{
				if (cycleTime < 10)
				{
					return 0; // Green
				}
				else if (cycleTime < 19)
				{
					return 2; // Red
				}
				else
				{
					return 1; // Yellow
				}
			}
		}

		public void AddOnInteriorChangedListener(MyCallback listener)
		{
			if (OnInteriorChanged == null)
			{
				OnInteriorChanged = listener;
			}
			else
			{
				OnInteriorChanged += listener;
			}
		}

		public void AddOnObjectInstantiatedListener(MyCallback<GameObject> listener)
		{
			if (OnObjectInstantiated == null)
			{
				OnObjectInstantiated = listener;
			}
			else
			{
				OnObjectInstantiated += listener;
			}
		}

		/// <summary>
		/// Builds the index lookups from ResourceDB before any level is loaded. An entity whose
		/// index is already present is logged and skipped, so the first entry for each index wins
		/// in both dictionaries.
		/// </summary>
		protected override void Awake()
		{
			base.Awake();

			mTransform = transform;

			furnitureCollection.Clear();
			entityCollection.Clear();
			foreach (ShEntity ent in ResourceDB.Instance.entityArray)
			{
				if (entityCollection.ContainsKey(ent.index))
				{
					Debug.LogError("[SM] Duplicate Entity in collection: " + ent.name);
					continue;
				}

				entityCollection.Add(ent.index, ent);

				if (ent is ShFurniture furn)
				{
					furnitureCollection.Add(furn.index, furn);
				}
			}

			prefabCollection.Clear();
			foreach (string path in ResourceDB.Instance.prefabArray)
			{
				// The prefab index is parsed from the last segment of the resource path, not from
				// the whole path.
				string[] t = path.Split(Paths.resourcePathSeparator);
				string name = t[t.Length - 1];
				int index = name.GetPrefabIndex();
				if (prefabCollection.ContainsKey(index))
				{
					Debug.LogError("[SM] Duplicate Prefab in collection: " + name);
					// The first prefab with a given index wins, and duplicates are skipped.
					continue;
				}

				prefabCollection[index] = path;
			}
		}

		private void OnDestroy()
        {
			ClearCustomAssets(true);
		}

		/// <summary>
		/// Paths under customFolder are resolved through customObjects; if the index is absent, the
		/// dictionary indexer throws. All other paths are loaded from Resources under
		/// prefabsDirectory, which yields null when nothing is found there.
		/// </summary>
		public GameObject GetPrefab(string path)
		{
			if (path.StartsWith(Paths.customFolder))
			{
				return customObjects[Paths.ResourceFilename(path).GetPrefabIndex()];
			}
			else
			{
				return Resources.Load<GameObject>(Path.Combine(Paths.prefabsDirectory, path));
			}
		}

		/// <summary>
		/// Adds empty static children until index is a valid child position. Each child is named
		/// after its own index. For example, with one child and index 3, it creates children named
		/// 1, 2 and 3; if index is already below childCount, it adds nothing.
		/// </summary>
		public void SetMinInteriors(int index)
		{
			while (mTransform.childCount <= index)
			{
				GameObject newInterior = new GameObject(mTransform.childCount.ToString());
				newInterior.transform.SetParent(mTransform);
				newInterior.isStatic = true;
			}
		}

		/// <summary>
		/// Creates the interior if needed, then activates only the child whose sibling index
		/// matches and deactivates all the others, before notifying listeners.
		/// </summary>
		public void SetInterior(int interiorIndex)
		{
			currentInterior = interiorIndex;
			SetMinInteriors(currentInterior);
			foreach (Transform interiorT in mTransform)
			{
				interiorT.gameObject.SetActive(interiorT.GetSiblingIndex() == currentInterior);
			}
			OnInteriorChanged?.Invoke();
		}

		/// <summary>
		/// Keeps the copy beside the original in the hierarchy, and preserves its world pose. An
		/// original with no parent is placed under mTransform itself rather than inside an
		/// interior.
		/// </summary>
		public GameObject Duplicate(GameObject original)
		{
			GameObject newInstance = GameObject.Instantiate(original);
			newInstance.name = original.name;
			if (original.transform.parent != null)
			{
				newInstance.transform.SetParent(original.transform.parent, true);
			}
			else
			{
				newInstance.transform.SetParent(mTransform, true);
			}
			OnObjectInstantiated?.Invoke(newInstance);
			return newInstance;
		}

		/// <summary>
		/// A negative interiorIndex leaves the object at the scene root. Otherwise the interior
		/// must already exist, because GetChild throws for an index past childCount; LoadLevel
		/// calls SetMinInteriors first for this reason.
		/// </summary>
		public GameObject Instantiate(GameObject original, int interiorIndex, Vector3 position, Quaternion rotation)
		{
			GameObject newInstance = GameObject.Instantiate(original, position, rotation);
			newInstance.name = original.name;
			if (interiorIndex >= 0)
			{
				newInstance.transform.SetParent(mTransform.GetChild(interiorIndex), true);
			}
			OnObjectInstantiated?.Invoke(newInstance);
			return newInstance;
		}

		/// <summary>
		/// Writes every object in every interior, active or not, as one JSON line. While writing,
		/// it tracks which required component types have been seen; each type is dropped from the
		/// set once any object carries it. Types still missing at the end are logged, but the text
		/// is returned anyway.
		/// </summary>
		public string SaveLevel()
		{
			HashSet<Type> requiredTypes = new HashSet<Type>()
			{
				typeof(ShJail),
				typeof(SpawnLocation)
			};

			List<GameObject> allGameObjects = AllGameObjects();
			StringBuilder builder = new StringBuilder();
			foreach (GameObject go in allGameObjects)
			{
				if (requiredTypes.Count > 0)
				{
					List<Type> foundTypes = new List<Type>();
					foreach (Type type in requiredTypes)
					{
						if (go.GetComponent(type))
						{
							foundTypes.Add(type);
						}
					}

					foreach (Type foundType in foundTypes)
					{
						requiredTypes.Remove(foundType);
					}
				}
				if (go.GetComponent<Serialized>() is Serialized serial)
				{
					// Objects with a Serialized component supply their own parameter object, and
					// CheckSave runs only after that object has been written.
					builder.AppendLine(JsonUtility.ToJson(serial.Parameters));
					serial.CheckSave();
				}
				else
				{
					builder.AppendLine(JsonUtility.ToJson(new PrefabParameters(go)));
				}
			}

			foreach (Type missing in requiredTypes)
			{
				Debug.LogError("[SM] Map missing required object: " + missing);
			}

			return builder.ToString();
		}

		/// <summary>
		/// Each line is parsed twice. The first parse reads the common fields (index, place,
		/// position, rotation) so that the right prefab can be instantiated. The second parse
		/// rereads the same line as the concrete parameter type of the new instance, so that fields
		/// specific to that type are filled before UpdateObject applies them. Lines whose index is
		/// unknown are logged and skipped.
		/// </summary>
		public void LoadLevel(string[] lines)
		{
			BPLogger.LogVerbose($"[SM] Map of {lines.Length} lines loaded in! Initializing..");
			foreach (string line in lines)
			{
				Parameters param = JsonUtility.FromJson<Parameters>(line);

				if (prefabCollection.TryGetValue(param.index, out string path))
				{
					SetMinInteriors(param.placeIndex);
					GameObject instance = Instantiate(GetPrefab(path), param.placeIndex, param.position, param.rotation);

					Parameters p;
					if (instance.GetComponent<Serialized>() is Serialized serial)
					{
						p = (Parameters)JsonUtility.FromJson(line, serial.Parameters.GetType());
					}
					else
					{
						p = JsonUtility.FromJson<PrefabParameters>(line);
					}

					p.UpdateObject(instance);
				}
				else
				{
					Debug.LogError("[SM] Cannot find prefab with index " + param.index);
				}
			}

			// Runs once, after every line has been placed, so that the bounds and the deferred
			// child actions see the whole map.
			MapLoaded();
		}

		/// <summary>
		/// The bounds start from a default Bounds at the origin with zero size, so the origin is
		/// always inside the result. Expand(100) then adds 100 to the total size, which is 50 on
		/// each side, before the physics broadphase is rebuilt.
		/// </summary>
		public void MapLoaded()
		{
			BPLogger.LogVerbose("[SM] Map loaded. Activating..");

			bounds = new Bounds();
			foreach (GameObject go in ActiveGameObjects())
			{
				foreach (MeshRenderer meshRend in go.GetComponentsInChildren<MeshRenderer>(true))
				{
					bounds.Encapsulate(meshRend.bounds);
				}
			}

			Bounds b = bounds;
			b.Expand(100);
			Physics.RebuildBroadphaseRegions(b, 16);

			// Each queued action is resolved by interior index and then sibling index. This
			// depends on the hierarchy matching the order in which the level placed its objects.
			// The list is cleared afterward so that the actions run only once.
			foreach (var pair in childActionPairs)
			{
				Serialized child = mTransform.GetChild(pair.childIndex.interiorIndex).GetChild(pair.childIndex.siblingIndex).GetComponent<Serialized>();
				pair.action.Invoke(child);
			}
			childActionPairs.Clear();
		}

		/// <summary>
		/// Runs backward over the children. Detaching each child matters because Destroy only takes
		/// effect later in the frame. Without the detach, childCount would still count the old
		/// interiors, SetInterior(0) would create nothing, and interior 0 would then be destroyed.
		/// </summary>
		public void Clear()
		{
			for (int i = mTransform.childCount - 1; i >= 0; --i)
			{
				Transform interiorT = mTransform.GetChild(i);
				Destroy(interiorT.gameObject);
				interiorT.parent = null;
			}

			SetInterior(0);
		}

		/// <summary>
		/// Returns an empty list when currentInterior has no matching child. Only children that are
		/// active themselves are included.
		/// </summary>
		public List<GameObject> ActiveGameObjects()
		{
			List<GameObject> allGameObjects = new List<GameObject>();
			if (currentInterior < mTransform.childCount)
			{
				foreach (Transform child in mTransform.GetChild(currentInterior))
				{
					if (child.gameObject.activeSelf)
					{
						allGameObjects.Add(child.gameObject);
					}
				}
			}
			return allGameObjects;
		}

		/// <summary>
		/// Collects the objects of all interiors in child order, including inactive ones. SaveLevel
		/// relies on this to write the full map.
		/// </summary>
		public List<GameObject> AllGameObjects()
		{
			List<GameObject> allGameObjects = new List<GameObject>();
			foreach (Transform interiorT in mTransform)
			{
				foreach (Transform child in interiorT)
				{
					allGameObjects.Add(child.gameObject);
				}
			}
			return allGameObjects;
		}

		/// <summary>
		/// Removes every custom index from the three lookups before customObjects itself is
		/// cleared. Passing false keeps the stored bundle bytes, which AssetCacheCheck needs. The
		/// call also unloads all AssetBundles together with their loaded objects, and deletes the
		/// snapshot folder.
		/// </summary>
		public void ClearCustomAssets(bool clearAssetFiles)
		{
			if (clearAssetFiles)
			{
				assetFiles.Clear();
			}

			foreach (int index in customObjects.Keys)
            {
				prefabCollection.Remove(index);
				furnitureCollection.Remove(index);
				entityCollection.Remove(index);
			}
			customObjects.Clear();
			ResourceDB.Instance.ResetResources();

			List<GameObject> children = new List<GameObject>();
			if (customObjectsT)
			{
				// Children are collected into a list first, and then destroyed in a separate loop.
				foreach (Transform child in customObjectsT)
				{
					children.Add(child.gameObject);
				}
			}
			foreach (GameObject child in children)
			{
				Destroy(child);
			}

			AssetBundle.UnloadAllAssetBundles(true);
			if (Directory.Exists(Paths.absoluteCustomSnapshotsPath))
			{
				Directory.Delete(Paths.absoluteCustomSnapshotsPath, true);
			}
		}

		/// <summary>
		/// Starts from an empty custom set, then loads every local bundle file plus every Steam
		/// file path. Folder and temp asset names and .manifest files are skipped. Snapshots are
		/// made only after all bundles are in.
		/// </summary>
		public void LoadAssetBundles()
		{
			ClearCustomAssets(true);

			List<string> assetFilePaths = Directory.GetFiles(Paths.absoluteAssetBundlesPath).ToList();
			foreach (string path in MonoBehaviourSingleton<SteamMain>.Instance.SteamFileArray())
			{
				assetFilePaths.Add(path);
			}

			foreach (string path in assetFilePaths)
			{
				string name = Path.GetFileNameWithoutExtension(path);

				if (name == Paths.folderAssetFile || name == Paths.tempAssetFile || Path.GetExtension(path) == ".manifest")
				{
					continue;
				}

				BPLogger.LogVerbose("[SM] Found asset: " + name + ", trying to load in..");

				LoadAssetBundle(path, true);
			}

			FinishCustomAssets();
		}

		/// <summary>
		/// For custom entities, the authored property values are copied into the disabled runtime
		/// scripts that LoadAssetBundle added, and the property components are then destroyed. Each
		/// object is then rendered to a PNG. The snapshot path is built by plain concatenation, so
		/// absoluteCustomSnapshotsPath must end with a separator.
		/// </summary>
		public void FinishCustomAssets()
		{
			BPLogger.LogVerbose($"[SM] Finished loading custom assets: Total: {customObjects.Count}");
			
			if (!Directory.Exists(Paths.absoluteCustomSnapshotsPath))
			{
				Directory.CreateDirectory(Paths.absoluteCustomSnapshotsPath);
			}

			foreach (GameObject go in customObjects.Values)
			{
				if (go.GetComponent<ShProperties>())
				{
					ShProperties shProp = CopyEntityScript<ShProperties>(go);
					ClProperties clProp = CopyEntityScript<ClProperties>(go);
					SvProperties svProp = CopyEntityScript<SvProperties>(go);
					GameObject.Destroy(shProp);
					GameObject.Destroy(clProp);
					GameObject.Destroy(svProp);
				}

				string snapshotPath = Paths.absoluteCustomSnapshotsPath + go.name + Paths.textureExtension;

				Texture2D snapshotTexture = AssetSnapshot.Render(go);
				if (snapshotTexture)
				{
					File.WriteAllBytes(snapshotPath, snapshotTexture.EncodeToPNG());
				}
				Destroy(snapshotTexture);
			}

			AssetSnapshot.Cleanup();
		}

		/// <summary>
		/// Returns the checksum of the bundle file bytes, or null if the bundle cannot be loaded.
		/// With storeAsset set, the bytes are kept under that checksum, so two identical files
		/// share one entry. Each GameObject in the bundle is instantiated under customObjectsT and
		/// keyed by its prefab index; a later asset with the same index replaces an earlier one.
		/// </summary>
		public string LoadAssetBundle(string filePath, bool storeAsset)
		{
			AssetBundle bundle = AssetBundle.LoadFromFile(filePath);
			if (bundle == null)
			{
				Debug.LogError("[SM] Failed to load AssetBundle!");
				return null;
			}

			byte[] data = File.ReadAllBytes(filePath);
			if (data == null)
			{
				Debug.LogError("[SM] Failed to read AssetBundle!");
				return null;
			}

			string checksum = Util.GetChecksum(data);
			if (storeAsset)
			{
				assetFiles[checksum] = new AssetData()
				{
					name = Path.GetFileName(filePath),
					data = data
				};
			}

			GameObject[] assets = bundle.LoadAllAssets<GameObject>();
			foreach (GameObject asset in assets)
			{
				GameObject newInstance = UnityEngine.Object.Instantiate(asset, customObjectsT);
				newInstance.name = asset.name;

				BPLogger.LogVerbose("[SM] Instantiated asset named " + asset.name + "!");

				int index = Util.GetPrefabIndex(newInstance);

				if (newInstance.GetComponent<ShProperties>() is ShProperties shProp)
				{
					BPLogger.LogVerbose($"[SM] [{asset.name}] Creating entity scripts..");

					// The added runtime scripts start disabled; FinishCustomAssets later fills
					// their fields from these property components.
					CreateEntityScript<ShProperties>(newInstance);
					CreateEntityScript<ClProperties>(newInstance);
					CreateEntityScript<SvProperties>(newInstance);

					ShEntity entity = newInstance.GetComponent<ShEntity>();
					entity.index = index;
					entityCollection[index] = entity;

					if (entity is ShFurniture furn)
					{
						furnitureCollection[furn.index] = furn;
					}
				}

				customObjects[index] = newInstance;

				BPLogger.LogVerbose($"[SM] [{asset.name}] [{index}] Added entity to collection customObjects!");

				// If cache exists, prevent cross-loading over reserved indices.
				// This should only happen with base game assets (as custom assets will fail to load because of duplicate names)
				if (prefabCollection.ContainsKey(index))
				{
					BPLogger.LogVerbose($"[SM] [{asset.name}] [{index}] Detected existing; finding fallback assets..");

					// Must read the old path before prefabCollection is overwritten further down.
					// Otherwise the lookup would return the new instance itself instead of the
					// existing asset.
					GameObject baseAsset = GetPrefab(prefabCollection[index]);

					// Missing references are filled from the existing asset by position in
					// GetComponentsInChildren order: the i-th target takes from the i-th source
					// when the source exists. For example, a second renderer with materials [null,
					// m] takes material 0 of the source's second renderer and keeps m.
					MeshFilter[] meshSources = baseAsset.GetComponentsInChildren<MeshFilter>();
					MeshFilter[] meshDest = newInstance.GetComponentsInChildren<MeshFilter>();
					int matchIndex = 0;
					foreach (MeshFilter target in meshDest)
					{
						if (!target.sharedMesh && matchIndex < meshSources.Length)
						{
							target.sharedMesh = meshSources[matchIndex].sharedMesh;
						}
						matchIndex++;
					}

					Renderer[] sources = baseAsset.GetComponentsInChildren<Renderer>();
					Renderer[] targets = newInstance.GetComponentsInChildren<Renderer>();
					matchIndex = 0;
					foreach (Renderer target in targets)
					{
						int subMatchIndex = 0;
						Material[] materials = target.sharedMaterials;
						foreach (Material mat in materials)
						{
							if (!mat && matchIndex < sources.Length && subMatchIndex < sources[matchIndex].sharedMaterials.Length)
							{
								materials[subMatchIndex] = sources[matchIndex].sharedMaterials[subMatchIndex];
							}
							subMatchIndex++;
						}
						target.sharedMaterials = materials;
						matchIndex++;
					}

					AudioSource[] audioSources = baseAsset.GetComponentsInChildren<AudioSource>();
					AudioSource[] audioDest = newInstance.GetComponentsInChildren<AudioSource>();
					matchIndex = 0;
					foreach (AudioSource target in audioDest)
					{
						if (!target.clip && matchIndex < audioSources.Length)
						{
							target.clip = audioSources[matchIndex].clip;
						}
						matchIndex++;
					}

					Animator[] animatorSources = baseAsset.GetComponentsInChildren<Animator>();
					Animator[] animatorDest = newInstance.GetComponentsInChildren<Animator>();
					matchIndex = 0;
					foreach (Animator target in animatorDest)
					{
						if (!target.runtimeAnimatorController && matchIndex < animatorSources.Length)
						{
							target.runtimeAnimatorController = animatorSources[matchIndex].runtimeAnimatorController;
						}
						matchIndex++;
					}

					Collider[] colliderSources = baseAsset.GetComponentsInChildren<Collider>();
					Collider[] colliderDest = newInstance.GetComponentsInChildren<Collider>();
					matchIndex = 0;
					foreach (Collider target in colliderDest)
					{
						if (!target.sharedMaterial && matchIndex < colliderSources.Length)
						{
							target.sharedMaterial = colliderSources[matchIndex].sharedMaterial;
						}
						matchIndex++;
					}
				}
				else
				{
					BPLogger.LogVerbose($"[SM] [{asset.name}] [{index}] Adding relationships..");

					// Add new asset to ResourceDatabase
					ResourceItem newItem = new ResourceItem(asset.name, Paths.customFolder, ResourceItem.Type.Asset);
					newItem.AddRelationships();
				}

				// Registers the custom path last, so that later GetPrefab calls for this index
				// resolve to customObjects.
				prefabCollection[index] = Paths.customFolder + Paths.resourcePathSeparator + asset.name;
			}

			return checksum;
		}

		/// <summary>
		/// Finds the runtime script type that is mapped from the property component's type and adds
		/// it disabled. Nothing is added if the component or the mapping is absent.
		/// </summary>
		private void CreateEntityScript<T>(GameObject newInstance) where T : MonoBehaviour
        {
			T prop = newInstance.GetComponent<T>();
			if (prop)
			{
				Type type = Util.EntityScriptFromProperty(prop.GetType());
				if (type != null)
				{
					if (newInstance.AddComponent(type) is MonoBehaviour script)
					{
						script.enabled = false;
					}
				}
			}
		}

		/// <summary>
		/// Copies fields from the property component into its runtime script, if both exist. It
		/// returns the property component, or null if there is none, so the caller can destroy it.
		/// </summary>
		private T CopyEntityScript<T>(GameObject newInstance) where T : MonoBehaviour
        {
			T prop = newInstance.GetComponent<T>();
			if (prop)
			{
				Type type = Util.EntityScriptFromProperty(prop.GetType());
				if (type != null)
				{
					if (newInstance.GetComponent(type) is MonoBehaviour script)
					{
						CopyAll(prop, script);
					}
				}

				return prop;
			}

			return default;
		}

		/// <summary>
		/// Walks the fields of the target, not the source.
		/// </summary>
		private void CopyAll(MonoBehaviour source, MonoBehaviour target)
		{
			Type sourceType = source.GetType();

			// Check target type. If the original component is initialized on start, we should simply move this at runtime.
			foreach (FieldInfo targetField in target.GetType().GetFields(flags))
			{
				FieldInfo sourceField = sourceType.GetField(targetField.Name, flags);
				// A target field with no same-named source field is treated as a link to a sibling
				// entity component. Field names are turned into type names to decide this. For
				// example, clFoo becomes LanvaTor.Entities.ClFoo, svFoo becomes SvFoo, and foo
				// becomes ShFoo. The field is set only when that type resolves.
				if (sourceField == null)
				{
					// Component reference!

					// First check for a source/target pair.
					if (targetField.Name.StartsWith("cl") && typeof(ClEntity).IsAssignableFrom(targetField.FieldType))
					{
						if (Type.GetType("LanvaTor.Entities.C" + targetField.Name.Substring(1)) != null)
						{
							targetField.SetValue(target, target.GetComponent<ClEntity>());
						}
					}
					else if (targetField.Name.StartsWith("sv") && typeof(SvEntity).IsAssignableFrom(targetField.FieldType))
					{
						if (Type.GetType("LanvaTor.Entities.S" + targetField.Name.Substring(1)) != null)
						{
							targetField.SetValue(target, target.GetComponent<SvEntity>());
						}
					}
					else if (typeof(ShEntity).IsAssignableFrom(targetField.FieldType))
					{
						if (Type.GetType("LanvaTor.Entities.Sh" + targetField.Name.First().ToString().ToUpper() + targetField.Name.Substring(1)) != null)
						{
							targetField.SetValue(target, target.GetComponent<ShEntity>());
						}
					}
				}
				else
				{
					// Either a value copy or a reference copy.
					object value = sourceField.GetValue(source);
					// An array source is copied element by element into a new list of the target's
					// element type. The target can be an array or a generic list, and it never
					// shares the source array object.
					if (sourceField.FieldType.IsArray)
					{
						Type elementType;
						if (targetField.FieldType.IsArray)
						{
							elementType = targetField.FieldType.GetElementType();
						}
						else
						{
							elementType = targetField.FieldType.GetGenericArguments()[0];
						}

						var newList = Util.CreateList(elementType);
						foreach (object obj in value as IEnumerable)
						{
							newList.Add(obj);
						}

						if (targetField.FieldType.IsArray)
						{
							Array newArr = Array.CreateInstance(elementType, newList.Count);
							newList.CopyTo(newArr, 0);
							targetField.SetValue(target, newArr);
						}
						else
						{
							targetField.SetValue(target, newList);
						}
					}
					else
					{
						// Reference values are resolved to live components first; any other value
						// is assigned as it is.
						if (!CopyScriptValue(sourceField, source, targetField, target))
						{
							targetField.SetValue(target, value);
						}
					}
				}
			}
		}

		/// <summary>
		/// A self reference resolves to the matching script type on the target's own object. Any
		/// other name is looked up as an entity by its prefab index. Returns true only for
		/// Reference values.
		/// </summary>
		private bool CopyScriptValue(FieldInfo sourceField, MonoBehaviour source, FieldInfo targetField, MonoBehaviour target)
        {
			if (sourceField.GetValue(source) is Reference reference)
			{
				if (reference.entityName == Paths.selfReferenceName)
				{
					Type refType = Util.EntityScriptFromReference(reference.GetType());
					targetField.SetValue(target, target.GetComponent(refType));
				}
				else
				{
					targetField.SetValue(target, ShManager.GetEntity(reference.entityName.GetPrefabIndex()));
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// Keeps assetFiles but clears the loaded custom objects. It then tries each stored hash as
		/// a file in the cache folder without storing it again. Flags follow the order in which
		/// assetFiles enumerates its keys; for example, three entries with only the second cached
		/// give [0, 1, 0].
		/// </summary>
		public byte[] AssetCacheCheck()
		{
			ClearCustomAssets(false);
			assetCacheExists = new byte[assetFiles.Count];
			int i = 0;
			foreach (string hash in assetFiles.Keys)
			{
				string path = Path.Combine(Paths.absoluteCachePath, hash);
				if (File.Exists(path))
				{
					assetCacheExists[i] = LoadAssetBundle(path, false) != null ? (byte)1 : (byte)0;
				}
				else
				{
					assetCacheExists[i] = 0;
				}
				++i;
			}

			return assetCacheExists;
		}

		/// <summary>
		/// On success, the cached bytes are left in mapData for later loading. A missing file
		/// leaves mapData unchanged and sets the flag to false.
		/// </summary>
		public bool MapCacheCheck()
		{
			string path = GetMapCachePath();
			if (File.Exists(path))
			{
				mapData = File.ReadAllBytes(path);
				if (mapData != null)
				{
					mapCacheExists = true;
					return mapCacheExists;
				}
			}
			mapCacheExists = false;
			return mapCacheExists;
		}

		public string GetMapCachePath()
		{
			return Path.Combine(Paths.absoluteCachePath, mapHash);
		}
	}
}
