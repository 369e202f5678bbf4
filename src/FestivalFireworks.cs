/*
 * Plays a one-off fireworks display. The static Play finds or reuses the single instance, and Open
 * activates the object and starts the show coroutine. The show spawns or repositions firework
 * objects at random local positions, waits five seconds, hides them and deactivates itself. The
 * fireworks list persists across shows, so later shows reuse objects that were spawned earlier.
 * The showRunning flag blocks overlapping shows and is cleared whenever the object is disabled.
 */
using System.Collections.Generic;
using UnityEngine;
using Mimenia.SDK.GUI;

public class FestivalFireworks : MonoBehaviour
{
    public static FestivalFireworks Instance;

    public Transform[] fireworkPrefab;
    public float timeDelay = 0.2f;
    public int fireworkCount = 0;

    private List<GameObject> fireworks = new List<GameObject>();
    private Vector2 fireworkTransform = new Vector2();
    private bool showRunning;

    void Awake()
    {
        Instance = this;
    }

    public static void Play()
    {
        if (Instance == null)
        {
            // Passing true lets GetComponentInChildren also find the component on an inactive
            // object, which is the state Close leaves it in between shows.
            Instance = GUIManager.Instance.GetComponentInChildren<FestivalFireworks>(true);
            if (Instance == null)
            {
                Debug.LogError("Fireworks is null");
                return;
            }
        }

        Instance.Open();
    }

    private bool TryOpen()
    {
        // No show starts in the first five seconds after a level loads; Open then returns without
        // doing anything.
        return Time.timeSinceLevelLoad >= 5;
    }

    public void Open()
    {
        if (!TryOpen() || showRunning) return;
        gameObject.SetActive(true);
        showRunning = true;

        StartCoroutine(FireworkShow());
    }

    private void Close()
    {
        gameObject.SetActive(false);
    }

    void OnDisable()
    {
        // Coroutines stop when the object is disabled, so no show is running afterwards.
        showRunning = false;
    }

    Vector2 NewFireworkTransform()
    {
        fireworkTransform.x = UnityEngine.Random.Range(-450, 450);
        fireworkTransform.y = UnityEngine.Random.Range(-250, 250);
        return fireworkTransform;
    }

    public System.Collections.IEnumerator FireworkShow()
    {
        var sec = new WaitForSeconds(0.2f);

        // Whenever fewer objects exist than fireworkCount, a full set of fireworkCount objects is
        // spawned. Otherwise every stored firework is reused at a new position.
        if (fireworks.Count < fireworkCount)
        {
            for (int i = 0; i < fireworkCount; i++)
            {
                Transform newItemObjectTransform =
                    Instantiate(fireworkPrefab[Random.Range(0, fireworkPrefab.Length)]);
                newItemObjectTransform.SetParent(transform);
                newItemObjectTransform.localScale = Vector3.one;
                newItemObjectTransform.localPosition = NewFireworkTransform();
                newItemObjectTransform.gameObject.SetActive(true);

                fireworks.Add(newItemObjectTransform.gameObject);
                yield return sec;
            }
        }
        else
        {
            foreach (var firework in fireworks)
            {
                firework.transform.localPosition = NewFireworkTransform();
                firework.SetActive(true);
                yield return sec;
            }
        }

        yield return new WaitForSeconds(5);

        // Hides one firework per frame. Close then deactivates the object, which also runs
        // OnDisable.
        foreach (var firework in fireworks)
        {
            firework.SetActive(false);
            yield return null;
        }

        Close();
    }
}
