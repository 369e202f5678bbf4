/*
 * Shows a display copy of the mob from mobEntityData under mobParent and loops its animation.
 * ShowMob hides all copies, then either reactivates the copy whose name matches or instantiates a
 * new one with its unit behaviours disabled and moved to the UI layer. New copies are kept for
 * later shows. Closing the window hides the copies and stops the animation routine.
 */
using Pathfinding.RVO;
using UnityEngine;
public class WindowWithMob : Mimenia.SDK.GUI.WindowBase
{
    [SerializeField] protected EntityData mobEntityData;
    [SerializeField] private GameObject mobParent;
    private Coroutine mobAnimatorRoutine;
    private void StartClickerAnim(GameObject clicker)
    {
        UnitAppearance.StartAnimationLoop(clicker.GetComponent<UnitAppearance>(), this, ref mobAnimatorRoutine);
    }

    /// <summary>
    /// Copies stay alive across shows and are named after mobEntityData.name so they can be found
    /// again; nothing here destroys them.
    /// </summary>
    private System.Collections.Generic.List<GameObject> allMobs = new System.Collections.Generic.List<GameObject>();
    private void HideMobsPrefabs()
    {
        foreach (var s in allMobs)
        {
            s.SetActive(false);
        }
        this.StopCoroutine(ref mobAnimatorRoutine);
    }
    private void ShowMobsPrefab(GameObject prefab)
    {
        HideMobsPrefabs();
        foreach (var s in allMobs)
        {
            // The match is by mobEntityData's name, not by the prefab argument, so the prefab
            // matters only when no copy exists yet.
            if (mobEntityData.name == s.name)
            {
                s.SetActive(true);
                StartClickerAnim(s);
                return;
            }
        }
        SetMobsPrefab(prefab);
    }
    private void SetMobsPrefab(GameObject prefab)
    {
        var clicker = Instantiate(prefab);

        // Turns off the unit, billboard, collider and RVO behaviours, so the copy acts only as a
        // picture inside the window.
        var clickerAnim = clicker.GetComponent<UnitAppearance>();
        if (clickerAnim != null)
            clickerAnim.enabled = false;

        var clickerBill = clicker.GetComponent<Billboard>();
        if (clickerBill != null)
            clickerBill.enabled = false;

        var clickerYard = clicker.GetComponent<YardUnit>();
        if (clickerYard != null)
            clickerYard.enabled = false;

        var clickerBox = clicker.GetComponent<BoxCollider>();
        if (clickerBox != null)
            clickerBox.enabled = false;

        var clickerScript = clicker.GetComponent<ClickerObject>();
        if (clickerScript != null)
            clickerScript.enabled = false;

        var clickerRVO = clicker.GetComponent<RVOController>();
        if (clickerRVO != null)
            clickerRVO.enabled = false;

        clicker.gameObject.layer = 5;
        clicker.name = mobEntityData.name;
        // The true argument includes inactive children, so every child, including hidden ones, is
        // moved to layer 5, the built-in UI layer.
        var childs = clicker.GetComponentsInChildren<Transform>(true);
        clicker.layer = 5;
        foreach (var t in childs)
        {
            t.gameObject.layer = 5;
        }
        clicker.SetActive(false);
        clicker.transform.SetParent(mobParent.transform, false);
        clicker.transform.localPosition = Vector3.zero;
        clicker.transform.rotation = new Quaternion(0, 0, 0, 0);
        clicker.SetActive(true);
        allMobs.Add(clicker);
        StartClickerAnim(clicker);
    }
    public void ShowMob()
    {
        mobParent.SetActive(true);
        ShowMobsPrefab(mobEntityData.prefab);
    }
    public override void OnClose()
    {
        // Stops the animation loop before the base close runs.
        HideMobsPrefabs();
        base.OnClose();
    }
}
