/*
 * Setting Apply to true processes every UI Text beneath this object, inactive ones included. Each
 * Text gets the optional replacement font, then the material mapped to its font in Materials, or
 * DefaultMaterial when no entry matches.
 */
using UnityEngine;

using System.Collections.Generic;
using System;
using Candlelight;

public class SetMaterialText : MonoBehaviour {

    public Material DefaultMaterial;
    public Font SetAllFontsTo;

    [SerializeField,PropertyBackingField ("Apply")] private bool apply;
    public List<FontToMaterial> Materials = new List<FontToMaterial>();

    public bool Apply {
        get { return apply; }
        set {
            if(value)
                DoApply ();
        }
    }

    void DoApply() {

        var texts = GetComponentsInChildren<UnityEngine.UI.Text> (true);
        
        foreach(var target in texts) {
            if(SetAllFontsTo != null) {
                target.font = SetAllFontsTo;
            }
            // Matching uses the font after any replacement, and the first matching entry wins.
            var mat = Materials.Find (t => t.Font == target.font);
            
            target.material = mat != null ? mat.Material : this.DefaultMaterial;
        }

    }

    [Serializable]
    public class FontToMaterial {
        public Font Font;
        public Material Material;
    }

}
