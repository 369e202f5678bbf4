/*
 * On editor reset, walks the root objects of every loaded scene, inactive children included, and
 * logs each TutorialStage found. Stages flagged HideInInspector have all of their hide flags reset
 * to None.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Mimenia.SDK.Tutorial;

public class HiddenScriptHunter : MonoBehaviour {

	void Reset () {
		for(int i = 0; i < SceneManager.sceneCount; i++) {
			var scene = SceneManager.GetSceneAt (i);
			if (!scene.IsValid())
				continue;

			var gos = scene.GetRootGameObjects ();
			foreach(var g in gos) {
				var coms = g.GetComponentsInChildren<TutorialStage> (true);
				foreach (var c in coms) {
					if (c.hideFlags.CheckFlag(HideFlags.HideInInspector)) {
						c.hideFlags = HideFlags.None;
						Debug.Log ("Found hidden stage: " + c.name, c);
					} else {
						Debug.Log ("Found visible stage: " + c.name, c);
					}
				}
			}
		}
	}
}
