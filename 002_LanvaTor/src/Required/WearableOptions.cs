/*
 * Serializable wrapper around an array of wearable names.
 */
using System;
using LanvaTor.Utility;

namespace LanvaTor.Required
{
    [Serializable]
    public struct WearableOptions
    {
        public string[] wearableNames;
    }
}
