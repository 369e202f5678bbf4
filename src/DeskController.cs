/*
 * Mirrors a quest manager's active quests onto a row of icon renderers, one slot per index.
 * OnEnable finds the manager component on the current player by the serialized type, hooks Refresh
 * to the manager's updates and to the player's item changes, and draws once. OnDisable removes
 * both handlers from the same manager.
 */
using Mimenia.SDK;
using Mimenia.SDK.Quests;
using Mimenia.SDK.Tools;
using UnityEngine;

public class DeskController : MonoBehaviour
{

    [TypeSerialisedFilter(typeof(TaskManagerBasic))]
    public TypeSerialized ManagerType;

    public Sprite IconActive;
    public Sprite IconReady;
    public Sprite IconComplete;

    public SpriteRenderer[] Icons;

    private TaskManagerBasic QuestManager;
    
    
    private void Refresh()
    {
        for (int i = 0; i < Icons.Length; i++)
        {
            var questInfo = QuestManager.ActiveQuests.Get(i);
            
            
            // A slot gets an icon only when the manager is available and the quest at that index
            // is Active or Complete with at least one task; every other case falls through and
            // clears the sprite.
            if (QuestManager.IsAvailable && questInfo != null && (questInfo.state == QuestState.Active || questInfo.state == QuestState.Complete))
            {
                if (questInfo.tasks.Count > 0)
                {
                    if (questInfo.state == QuestState.Complete)
                    {
                        Icons[i].sprite = IconComplete;
                    }
                    else
                    {
                        // For quests still Active, the ready flag picks IconReady over IconActive.
                        Icons[i].sprite = questInfo.ready ? IconReady : IconActive;    
                    }
                    
                    continue;
                }
                
            }

            Icons[i].sprite = null;

        }
    }
    
    private void OnEnable()
    {
        // The type stored in ManagerType is filtered to TaskManagerBasic, and the cast relies on
        // that.
        QuestManager = (TaskManagerBasic)Player.Current.GetComponent(ManagerType);
        QuestManager.OnUpdate += Refresh;
        QuestManager.Player.Items.ItemsUpdatedEvent += OnItems;
        Refresh();
    }

    private void OnDisable()
    {
        QuestManager.OnUpdate -= Refresh;
        QuestManager.Player.Items.ItemsUpdatedEvent -= OnItems;
    }


    private void OnItems(int _pId, int _pCount, Mimenia.SDK.Plugins.StatisticTag pStatisticTag)
    {
        Refresh();
    }




}
