/*
 * Tutorial step that starts a circus cooldown Seconds from now. Until it passes, IsAvailable is
 * false and a tap on a finished circus shows the minutes left.
 */
using Mimenia.SDK.Tools;
using Mimenia.SDK.Tutorial;
using UnityEngine;

public class TutorialActionCircusSetCooldown : TutorialAction
{
    public const string Name = "Behaviour/EntityCircus/SetCooldown";
    public int Seconds = 60;

    protected override void Begin()
    {
        EntityCircus circus = this.GetTarget<EntityCircus>();
        if (circus == null)
        {
            Debug.LogError("No Circus selected");
            Complete();
            return;
        }
        circus.NextAvailable = Clocks.time + Seconds;
        Complete();
    }
}
