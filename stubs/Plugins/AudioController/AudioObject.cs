// Stands in for the audio toolkit's AudioObject, one sound playing: it plays until stopped (AudioController.Playing).
public delegate void AudioEventDelegate(AudioObject audioObject);

public class AudioObject
{
    public AudioEventDelegate completelyPlayedDelegate;
    public bool stopAfterFadeOut;
    /// <summary>The id it was played by.</summary>
    public string audioID;

    public void Stop()
    {
        AudioController.Playing.Remove(this);
    }

    public void Stop(float _fadeOutLength)
    {
        Stop();
    }
}
