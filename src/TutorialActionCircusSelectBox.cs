/*
 * Tutorial step that makes the box of the first ready circus order the only UI target, falling
 * back to the first order not yet complete, and then updates the camera limits.
 */
using Mimenia.SDK.Quests;
using Mimenia.SDK.Tutorial;
using UnityEngine;

public class TutorialActionCircusSelectBox : TutorialAction
{
    public const string Name = "Behaviour/EntityCircus/SelectBox";
    public const string Description = "Выбирает ящик в цикре в UITargets";

    protected override void Begin()
    {
        EntityCircus circus = this.GetTarget<EntityCircus>();
        if (circus == null)
        {
            Debug.LogError("No circus selected");
            Complete();
            return;
        }
        Owner.UITargets.Clear();
        int index = -1;
        int firstReady = -1;
        // firstReady holds the first incomplete order seen before any ready one. For orders
        // complete, open, ready it picks index 2; for complete, open with none ready it picks 1.
        for (int i = 0, tasksLength = circus.Tasks.Length; i < tasksLength; i++)
        {
            QuestInfo questInfo = circus.Tasks[i];
            if (questInfo.ready)
            {
                index = i;
                break;
            }
            if(firstReady < 0 && questInfo.state != QuestState.Complete)
                firstReady = i;
        }
        
        EntityCircusView view = circus.GetViewComponent<EntityCircusView>();
        EntityCircusBox circusBox = view.GetBox(index >= 0 ? index : firstReady);
        if (circusBox != null)
        {
            Owner.UITargets.Add(circusBox.gameObject);
            GameCamera.UpdateRestrictions();
        }

        Complete();
    }
}
