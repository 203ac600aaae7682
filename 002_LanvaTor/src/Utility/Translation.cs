/*
 * Holds one string per supported language, each defaulting to "Undefined"; Text returns the entry
 * picked by the static ShManager.language.
 */
using LanvaTor.Managers;

namespace LanvaTor.Utility
{
    [System.Serializable]
    public sealed class Translation
    {
        public string EN = "Undefined";
        public string PL = "Undefined";
        public string RU = "Undefined";
        public string ES = "Undefined";
        public string BR = "Undefined";
        public string TR = "Undefined";
        public string FR = "Undefined";
        public string DE = "Undefined";

        public string Text()
        {
            // Throws a NullReferenceException if ShManager.language has not been set.
            return ShManager.language.GetText(this);
        }
    }
}
