/*
 * Shows a mine's requirements. An unrepaired mine shows its repair time and components under the
 * BUILD tag. A repaired mine shows its first recipe's time and components under the RECIPE tag.
 * SetItems moves the basic currency out of the list into a separate coin label. OK either tries
 * the repair or starts that recipe's job, then closes.
 */
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Tools;
using UnityEngine;
using UnityEngine.UI;

public class UIMine : UINeedItem {
	[SerializeField] private GUIList Items;
	[SerializeField] private Text coinLabel;
	[SerializeField] private Text timeLabel;

	private EntityMine myEntity;

	private void Init(EntityMine pEntity){
		myEntity = pEntity;
		if (!myEntity.IsRepaired){
			timeLabel.text = Clocks.SecToTime(myEntity.RepairInfo.Time);
			SetItems(myEntity.RepairInfo.Components, StatisticTag.BUILD, myEntity.ViewGameObject);
		}
		else{
			ItemCraftData cData = myEntity.GetSettings<ComponentJobQueueSettings>().RecipeList[0];
			timeLabel.text = Clocks.SecToTime(cData.Time);
			SetItems(cData.Components, StatisticTag.RECIPE, myEntity.ViewGameObject);
		}

		// Open is skipped when the window is already open, so a second Show only refreshes its
		// contents.
		if (!IsOpened){
			Open();
		}
	}

	public override void SetItems(System.Collections.Generic.IList<Item> items, StatisticTag pTag, GameObject pObj){
		// Works on a copy so the caller's list keeps its currency entry. For example, coins x50
		// and wood x3 give a coinLabel of "50" and a list showing only wood. Find removes just the
		// first currency entry.
		System.Collections.Generic.List<Item> itemsTemp = new System.Collections.Generic.List<Item>(items);
		Item find = itemsTemp.Find(it => it.Data.id == ItemDatabase.instance.basicCurrencyId);
		if (find != null){
			coinLabel.text = find.Count.ToString();
			itemsTemp.Remove(find);
		}
		else{
			coinLabel.text = string.Empty;
		}

		base.SetItems(itemsTemp, pTag, pObj);
	}

	public static void Show(EntityBase pEntity){
		EntityMine component = pEntity as EntityMine;
		// Entities that are not an EntityMine are ignored.
		if (component == null) return;
		GUIManager.Instance.GetWindow<UIMine>().Init(component);
	}

	public override void OkButtonClick(){
		// This uses the same repaired check as Init, so the action matches what the window
		// displayed.
		if (!myEntity.IsRepaired){
			myEntity.TryRepair(false);
		}
		else{
			var cData = myEntity.GetSettings<ComponentJobQueueSettings>().RecipeList[0];
			myEntity.StartJob(cData);
		}

		Close();
	}
}
