// Stands in for Unity (UnityEngine.Object).
namespace UnityEngine { public class Object { } }
