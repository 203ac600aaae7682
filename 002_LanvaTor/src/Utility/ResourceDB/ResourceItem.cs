using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using LanvaTor.Managers;

namespace LanvaTor.Utility.ResourceDB
{
    /// <summary>
    /// Lookups index resources by ID, so an item's ID must equal its position in
    /// ResourceDB.Instance.resources. The constructor keeps this by taking indexID and adding
    /// itself in one step.
    /// </summary>
    [Serializable]
    public class ResourceItem
    {
        // The ID for this resource, used for loading and unloading from the database
        public int ID;
        // The base name of the object
        public string name;
        // The path is the relative path from a predefined base
        public string path;
        // The type of this resource
        public Type type;
        // Children or this, contains ID of resourceItems under us in the hierarchy
        public List<int> children;
        // The parent of this in the tree
        public int parent;
        public enum Type
        {
            Unknown = 0,
            Folder = 1,
            Asset = 2,
        }

        // Create ResourceItem
        public ResourceItem(string aItemName, string aPath, Type aType)
        {
            ID = ResourceDB.Instance.indexID++;

            // Only the last extension is stripped: "car.prefab" becomes "car" and "a.b.c" becomes
            // "a.b". A leading dot, as in ".cfg", keeps the full name.
            int dotPos = aItemName.LastIndexOf(".");
            if (dotPos > 0)
            {
                name = aItemName.Substring(0, dotPos);
            }
            else
            {
                name = aItemName;
            }
            path = aPath;
            type = aType;

            // Only folders get a children list; assets keep null.
            if (type == Type.Folder)
            {
                children = new List<int>();
            }
            ResourceDB.Instance.resources.Add(this);
        }

        // Gets a ResourceItem based on its path.
        // Path should be a valid filesystem path.
        public ResourceItem GetChild(string aPath)
        {
            if (type != Type.Folder)
            {
                return null;
            }

            string child;
            // Paths split on backslash only. With duplicate names the last matching child wins.
            int split = aPath.IndexOf('\\');
            if (split >= 0)
            {
                child = aPath.Substring(0, split);
                aPath = aPath.Substring(split + 1);
            }
            else
            {
                child = aPath;
                aPath = "";
            }

            ResourceItem childItem = null;
            foreach (int childNum in children)
            {
                ResourceItem ri = ResourceDB.Instance.resources[childNum];
                if (ri.name == child)
                {
                    childItem = ri;
                }
            }

            if (childItem == null)
            {
                return null;
            }
            if (!String.IsNullOrEmpty(aPath))
            {
                return childItem.GetChild(aPath);
            }
            return childItem;
        }

        // Gets resources from this resource.
        public IEnumerable<ResourceItem> GetChildren(string aName, Type aResourceType, bool aSearchSubFolders)
        {
            if (type != Type.Folder)
                yield break;

            // Name match is a case-insensitive substring, and Unknown matches every type. Direct
            // children come before subfolder results.
            bool checkName = !string.IsNullOrEmpty(aName);
            bool checkType = aResourceType != Type.Unknown;

            foreach (int i in children)
            {
                var resourceItem = ResourceDB.Instance.resources[i];
                if (checkType && resourceItem.type != aResourceType)
                    continue;

                if (!checkName || resourceItem.name.ToLower().Contains(aName.ToLower()))
                    yield return resourceItem;
            }

            if (aSearchSubFolders)
            {
                // Search through the subFolders
                foreach (int i in children.Where(i => ResourceDB.Instance.resources[i].type == Type.Folder))
                {
                    foreach (var resourceItem in ResourceDB.Instance.resources[i].GetChildren(aName, aResourceType, true))
                        yield return resourceItem;
                }
            }
        }

        // Returns the prefab this represents.
        public GameObject LoadRuntime()
        {
            return MonoBehaviourSingleton<SceneManager>.Instance.GetPrefab(Path.Combine(path, name));
        }
        public GameObject LoadEditor()
        {
            return Resources.Load<GameObject>(Path.Combine("Prefab/", path, name));
        }

        // Adds relationships to tree.
        public void AddRelationships()
        {
            // ID 0 gets no parent. Items with an empty path attach to root. The parent must be a
            // folder, since only folders have a children list.
            if (ID != 0)
            {

                if (String.IsNullOrEmpty(path))
                {
                    parent = ResourceDB.Instance.root.ID;
                }
                else
                {
                    parent = ResourceDB.Instance.GetFolder(path).ID;
                }
                ResourceDB.Instance.resources[parent].children.Add(ID);
            }
        }
    }
}
