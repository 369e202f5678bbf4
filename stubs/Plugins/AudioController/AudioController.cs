// Stands in for the audio toolkit's AudioController: nothing sounds; it keeps the ids of the sounds played.
using System.Collections.Generic;
using UnityEngine;

public class AudioController : MonoBehaviour
{
    /// <summary>The ids played, in order, for a test to read.</summary>
    public static readonly List<string> Played = new List<string>();

    public static void Play(string _audioID)
    {
        Played.Add(_audioID);
    }
}
