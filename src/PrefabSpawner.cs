/*
 * Spawns Prefab once in Awake as a child of this object at local Position with unit scale, resets
 * its rotation unless KeepPrefabRotation is set, and activates it.
 */
using UnityEngine;

//Простой класс, спавнящий любой префаб в месте, где висит этот скрипт
public class PrefabSpawner : MonoBehaviour
{
    public GameObject Prefab;
    private GameObject instance;

    public Vector3 Position = Vector3.zero;
    public bool KeepPrefabRotation = true;

    void Awake()
    {
        if (this.instance != null)
            return;
        
        var instance = (GameObject)Instantiate(Prefab);
        
        Transform instTr = instance.transform;
        // The world pose is kept on parenting, then position and scale are overwritten in local
        // space.
        instTr.SetParent(transform, true);
        instTr.localPosition = Position;
        instTr.localScale = Vector3.one;

        if (!KeepPrefabRotation)
        {
            instTr.localRotation = Quaternion.identity;
        }
        instance.gameObject.SetActive(true);
        this.instance = instance;
    }
}
