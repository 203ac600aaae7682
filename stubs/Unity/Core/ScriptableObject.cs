// Stands in for Unity: UnityEngine.ScriptableObject (a data asset; a prefab file may hold one, see Resources.cs).
namespace UnityEngine
{
    public class ScriptableObject : Object { }
}
