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
        var sound = new AudioObject { audioID = _audioID };
        Playing.Add(sound);
        return sound;
    }

    /// <summary>A sound played at an object (it follows the object).</summary>
    public static AudioObject Play(string _audioID, Transform _parentObj)
    {
        return Play(_audioID, _parentObj != null ? _parentObj.position : Vector3.zero);
    }

    /// <summary>A sound played at an object after _delay seconds, from _startTime into the clip.</summary>
    public static AudioObject Play(string _audioID, Transform _parentObj, float _volume, float _delay = 0f, float _startTime = 0f)
    {
        return Play(_audioID, _parentObj);
    }

    /// <summary>Stops each sound playing with that id.</summary>
    public static bool Stop(string _audioID)
    {
        return Playing.RemoveAll(_sound => _sound.audioID == _audioID) > 0;
    }

    /// <summary>Stops each sound playing with that id, fading it out.</summary>
    public static bool Stop(string _audioID, float _fadeOutLength)
    {
        return Stop(_audioID);
    }
}
