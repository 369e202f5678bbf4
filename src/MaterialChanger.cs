/*
 * Assigning a non-null Material writes it as sharedMaterial to every Renderer beneath this object,
 * inactive ones included. The serialized field is then cleared, and the getter returns null.
 */
using UnityEngine;
using Candlelight;

public class MaterialChanger : MonoBehaviour {

    [PropertyBackingField ("Material")]
    [UnityEngine.SerializeField] private Material material;

    public Material Material {
        get { return null; }
        set {
            if (value == null)
                return;
            material = null;
            var rends = GetComponentsInChildren<Renderer> (true);
            for(int i = rends.Length-1; i >= 0; i--) {
                rends [i].sharedMaterial = value;
            }
        }
    }

}
