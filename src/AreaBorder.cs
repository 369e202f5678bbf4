/*
 * Shows or hides a border object according to the unlock state of the zones it depends on. Awake
 * subscribes Check to each dependency's OnUnlocked and OnDestroy removes the same handlers; every
 * raise re-evaluates all dependencies, not just the one that changed.
 */
using UnityEngine;

[SelectionBase]
public class AreaBorder : MonoBehaviour
{
    public enum ShowMode
    {
        ShowWhenClosed = 0,
        ShowWhenOpenable = 1
    }
    public ShowMode Mode;
    public Area[] Dependencies = new Area[0];

    private void Awake()
    {
        if(Dependencies == null)
            return;
        
        for (int i = Dependencies.Length - 1; i >= 0; i--)
        {
            if(Dependencies[i] == null)
                continue;
            
            Dependencies[i].OnUnlocked += Check;
        }
    }

    private void OnDestroy()
    {
        if (Dependencies == null)
            return;

        for (int i = Dependencies.Length - 1; i >= 0; i--)
        {
            if (Dependencies[i] == null)
                continue;

            Dependencies[i].OnUnlocked -= Check;
        }
    }

    private void Check(bool _b)
    {
        Check();
    }
    
    /// <summary>
    /// ShowWhenClosed shows the object while any non-null dependency is locked, and
    /// ShowWhenOpenable while any can be opened. With no dependencies, or only null ones, the
    /// object is hidden.
    /// </summary>
    private void Check()
    {
        bool show = false;

        switch (Mode)
        {
            case ShowMode.ShowWhenClosed:
                show = false;
                for (int i = Dependencies.Length - 1; i >= 0; i--)
                {
                    if (Dependencies[i] != null && !Dependencies[i].Unlocked)
                    {
                        show = true;
                        break;
                    }
                }

                break;
            case ShowMode.ShowWhenOpenable:
                show = false;
                for (int i = Dependencies.Length - 1; i >= 0; i--)
                {
                    if (Dependencies[i] != null && Dependencies[i].EnabledForOpen)
                    {
                        show = true;
                        break;
                    }
                }

                break;
        }

        gameObject.SetActive(show);
    }
}
