using System;
using UnityEngine;

/// <summary>
/// Shows one of its modes: the objects of the mode set are active, those of the other modes not
/// (an object of several modes stays active in each of them).
/// </summary>
public class EntityModeSwitcher : MonoBehaviour
{
    [Serializable]
    public class ModeObjects
    {
        public GameObject[] Objects = new GameObject[0];
    }

    [SerializeField] private ModeObjects[] modes = new ModeObjects[0];

    private int mode;

    public int Mode
    {
        get { return mode; }
        set
        {
            mode = value;
            for (int i = 0; i < modes.Length; i++)
                if (i != value)
                    foreach (GameObject obj in modes[i].Objects)
                        obj.SetActive(false);
            if (value >= 0 && value < modes.Length)
                foreach (GameObject obj in modes[value].Objects)
                    obj.SetActive(true);
        }
    }
}
