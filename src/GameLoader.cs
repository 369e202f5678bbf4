/*
 * Additively loads the DevelopUI and "main decor" scenes when this object wakes.
 */
using UnityEngine;

public class GameLoader : MonoBehaviour
{
    // Use this for initialization
    void Awake()
    {
        // The IsValid check skips a scene that is already loaded, so it is never added twice;
        // DevelopUI loads synchronously, and "main decor" loads asynchronously.
        if(!UnityEngine.SceneManagement.SceneManager.GetSceneByName("DevelopUI").IsValid())
            UnityEngine.SceneManagement.SceneManager.LoadScene("DevelopUI", UnityEngine.SceneManagement.LoadSceneMode.Additive);

        if(!UnityEngine.SceneManagement.SceneManager.GetSceneByName("main decor").IsValid())
            UnityEngine.SceneManagement.SceneManager.LoadSceneAsync("main decor", UnityEngine.SceneManagement.LoadSceneMode.Additive);
    }
}
