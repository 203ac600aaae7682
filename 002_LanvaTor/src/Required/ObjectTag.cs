/*
 * Tag name strings for GameObjects. Unity only accepts tags that are defined in the project's tag
 * list, and Untagged is its built-in default tag.
 */
using UnityEngine;

namespace LanvaTor.Required
{
    public static class ObjectTag
    {
        public const string untagged = "Untagged";
        public const string nonStaticTag = "NonStatic";
        public const string grassTag = "Grass";
        public const string fireTag = "Fire";
        public const string junctionTag = "Junction";
        public const string interSectionTag = "Intersection";
        public const string trafficLightTag = "TrafficLight";
        public const string folderTag = "Folder";
        public const string climbableTag = "Climbable";
    }
}
