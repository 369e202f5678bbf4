// Stand-in for Unity's UnityEngine.SortingLayer: the sorting layers' ids by name ("Default" first; a new name is added at the end).
using System.Collections.Generic;

namespace UnityEngine {
    public struct SortingLayer {
        static readonly List<string> names = new List<string> { "Default" };

        /// <summary>The id of the named layer; the project's layer list is not here, so a name not seen before is added.</summary>
        public static int NameToID(string name) {
            if (string.IsNullOrEmpty(name)) return 0;
            int i = names.IndexOf(name);
            if (i < 0) { i = names.Count; names.Add(name); }
            return i;
        }
    }
}
