// Stand-in for Unity's UnityEngine.SortingLayer: the sorting layers by name, id and order ("Default" first; a new name is added at the end).
using System;
using System.Collections.Generic;

namespace UnityEngine {
    public struct SortingLayer {
        static readonly List<string> names = new List<string> { "Default" };
        int m_Id;

        static int Index(int id) { return id >= 0 && id < names.Count ? id : -1; }
        public int id { get { return m_Id; } }
        public string name { get { return IDToName(m_Id); } }
        public int value { get { return GetLayerValueFromID(m_Id); } }
        public static SortingLayer[] layers {
            get { var a = new SortingLayer[names.Count]; for (int i = 0; i < a.Length; i++) a[i].m_Id = i; return a; }
        }
        /// <summary>The id of the named layer; the project's layer list is not here, so a name not seen before is added.</summary>
        public static int NameToID(string name) {
            if (string.IsNullOrEmpty(name)) return 0;
            int i = names.IndexOf(name);
            if (i < 0) { i = names.Count; names.Add(name); }
            return i;
        }
        public static string IDToName(int id) { int i = Index(id); return i >= 0 ? names[i] : "<unknown layer>"; }
        public static bool IsValid(int id) { return Index(id) >= 0; }
        public static int GetLayerValueFromID(int id) { return Math.Max(0, Index(id)); }
        public static int GetLayerValueFromName(string name) { int i = names.IndexOf(name ?? ""); return Math.Max(0, i); }
    }
}
