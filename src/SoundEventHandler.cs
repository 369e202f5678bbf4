/*
 * Plays sound effects at this object's position and keeps the last AudioObject so that it can be
 * stopped or cleared when it ends. With remainOnDestroy set, the sound gets no end callback and is
 * not stopped on OnDestroy.
 */
using Mimenia.SDK;
using UnityEngine;

public class SoundEventHandler : MonoBehaviour {

	private AudioObject player;

	[SerializeField]
	private bool remainOnDestroy;


	[SerializeField]
	private bool preventOverlap = true;


	public void playSound(string _soundID)
	{
		// Nothing plays when sfx is off, the active player is not loaded, or the id is null or
		// empty.
		if (!SoundManager.sfx || !Player.Active.Loaded || string.IsNullOrEmpty(_soundID))
			return;

		if (player != null && preventOverlap)
			stopSound(-1);

		player = AudioController.Play(_soundID, transform.position);
		if (player == null || remainOnDestroy)
			return;
		// Removing before adding keeps a single OnSoundEnded subscription even if the same
		// AudioObject is returned again.
		player.completelyPlayedDelegate -= OnSoundEnded;
		player.completelyPlayedDelegate += OnSoundEnded;
		
	}

	public void stopPermanent(float fade = -1)
	{
		stopSound(fade);
	}

	public void stopSound(float fade = -1)
	{
		if (player == null)
			return;
		player.completelyPlayedDelegate -= OnSoundEnded;

		// A positive fade stops with a fade-out of that length; zero or the default -1 stops at
		// once.
		player.stopAfterFadeOut = fade > 0;

		if (player.stopAfterFadeOut)
			player.Stop(fade);
		else
			player.Stop();
		

		player = null;
	}

	void OnSoundEnded(AudioObject finished)
	{
		finished.completelyPlayedDelegate -= OnSoundEnded;
		player = null;
	}

	void OnDestroy()
	{	
		if(!remainOnDestroy)
			stopSound(-1);
	}

}
