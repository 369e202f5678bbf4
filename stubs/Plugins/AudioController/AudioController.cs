// Stands in for the audio toolkit's AudioController: nothing sounds; it keeps the ids of the sounds played, and the sounds played at a point that are not stopped.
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

    /// <summary>The sounds played at a point and not stopped: nothing sounds, so none plays to its end.</summary>
    public static readonly List<AudioObject> Playing = new List<AudioObject>();

    public static AudioObject Play(string _audioID, Vector3 _worldPosition)
    {
        Played.Add(_audioID);
        var sound = new AudioObject();
        Playing.Add(sound);
        return sound;
    }
}
