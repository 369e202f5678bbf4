/*
 * Binds an EntityChristmasTree to its scene. It picks the tree animation by tree level, shows or
 * hides the gift boxes as the reward becomes ready, and plays the collect and level-up sequences.
 * Init subscribes to the tree's events and OnDestroy unsubscribes. On collection, the item-gain
 * effects are first held by PrepareToCollect. PlayCollectAnimation then deals the held gains one
 * unit at a time across the presents and releases each share when its box opens. Every handler
 * that starts a sequence first stops all coroutines, so a new sequence cuts off the running one.
 */
using UnityEngine;
using System.Collections;
using System.Linq;

using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Items;

public class ChristmasTreeView : MonoBehaviour, IEntityView
{
    #region Монобех

    //Анимация елки
    public Animator TreeAnim;
    
    /// <summary>
    /// Set by Init, not the inspector, and left null when the bound entity is not a christmas tree;
    /// OnDestroy relies on that null.
    /// </summary>
    [System.NonSerialized]
    public EntityChristmasTree Tree;
    
    //Подарки
    public ChristmasTreePresent[] Presents;

    [System.Serializable]
	public class LevelImage
	{
		/// <summary>
		/// Lowest tree level this entry applies to; GetLevelInfo expects entries in ascending order
		/// of this value.
		/// </summary>
		public int TreeLevel;
		public StringHashed StayAnim;
		public StringHashed CompleteAnim;
		public StringHashed HappyAnim;

    }

    // - Словарь наполнения
    public LevelImage[] Images = new LevelImage[1];

    //Эффекты
    public ParticleSystem[] LevelUpEffects;

    void Awake()
    {
        // Boxes start hidden; ShowBoxes reveals them once the reward is ready.
        foreach(var o in Presents)
            o.gameObject.SetActive(false);
    }

    //IEntityView
    public void Init(EntityBase _base, EntityData _data)
    {
        Tree = _base as EntityChristmasTree;
        if(Tree == null)
            return;

        Tree.OnRewardReady += UpdateReward;
        Tree.OnBeforeRewardCollected += this.PrepareToCollect;
        Tree.OnRewardCollected += this.OnCollect;
        Tree.OnDecorationUsed += this.OnLevel;

        // Level currently shown, so OnLevel can tell whether a decoration moved the tree into a
        // different image entry.
        treeLevelVisual = Tree.TreeLevel;

        UpdateReward();
    }

    void OnDestroy()
    {
        if(Tree == null)
            return;

        Tree.OnBeforeRewardCollected -= this.PrepareToCollect;
        Tree.OnRewardReady -= UpdateReward;
        Tree.OnRewardCollected -= OnCollect;
        Tree.OnDecorationUsed -= OnLevel;
    }

    //Отложить эффекты получения предметов до анимации подарков
    private void PrepareToCollect()
    {
        // Holds the item effects of the coming removal and reward so they can be played from the
        // presents instead of at once.
        Tree.Player.Items.EffectDelayBegin();
    }

    // - Стандартное получение награды с елки через "виртуальный тап"
    private void OnCollect()
    {
        this.StopAllCoroutines();
        this.StartCoroutine(PlayCollectAnimation());
    }

    int treeLevelVisual;
    
    void OnLevel(ItemCraftData _itemCraftData)
    {
        // Entries are compared by reference. With entries at levels 0 and 5, going from 3 to 4
        // yields the same entry and plays nothing, while going from 4 to 6 changes the entry and
        // plays the level-up.
        bool isChangedLevel = this.GetLevelInfo(this.treeLevelVisual) != this.GetLevelInfo(Tree.TreeLevel);

        this.treeLevelVisual = Tree.TreeLevel;

        if(isChangedLevel)
        {
            this.StopAllCoroutines();
            this.StartCoroutine(PlayLevelUpAnimation());
        }
    }

    IEnumerator PlayLevelUpAnimation()
    {
        //Партиклы на игрушках
        foreach(ParticleSystem pName in LevelUpEffects)
            pName.Play();

        //Подождать
        yield return new WaitForSeconds(3f);

        Vector3 scl = this.TreeAnim.transform.localScale;
        // Squash-and-stretch over 0.5 s that ends at quarter scale; the tree image is swapped
        // while it is small.
        TweenScaleMulti.Begin(this.TreeAnim.gameObject, 15/30f, scl, 
            new Vector3(1.0f, 1.0f, 1.0f),
            new Vector3(1.2f, 0.9f, 1.2f),
            new Vector3(1.15f, 0.95f, 1.15f),
            new Vector3(1.1f, 1.1f, 1.1f),
            new Vector3(1f, 1f, 1f),
            new Vector3(0.25f, 0.25f, 0.25f));

        //Дым
        int cnt = 0;
        // cnt is incremented in the condition, so the body sees 1 to 5 and the puffs descend from
        // 4 units above the tree down to its position.
        while(cnt++ < 5)
        {
            ClickerObjectBase.PlayPuff(TreeAnim.transform.position + Vector3.up*(5-cnt), "Puff");
            yield return new WaitForSeconds(0.1f);
        }

        UpdateTreeImage();

        // Grows the tree back from quarter scale with an overshoot after the new image is in
        // place.
        TweenScaleMulti.Begin(this.TreeAnim.gameObject, 6 / 30f, scl,
            new Vector3(0.25f, 0.25f, 0.25f),
            new Vector3(0.9f, 1.2f, 0.9f),
            new Vector3(1.05f, 0.95f, 1.05f),
            new Vector3(1, 1, 1));
    }

    // - Анимация получения награды: подарки раскрываются по очереди
    IEnumerator PlayCollectAnimation()
    {
        LevelImage info = (GetLevelInfo(Tree.TreeLevel));
        TreeAnim.Play(info.HappyAnim.Hash);

        // Ends the delay begun in PrepareToCollect and takes the held effects.
        var effects = Tree.Player.Items.EffectDelayEnd();
        var customStacks = new PlayerItems.EffectStack[Presents.Length];
        {
            for(int i = customStacks.Length - 1; i >= 0; --i)
                customStacks[i] = new PlayerItems.EffectStack();
            // Walks the stack backwards so RemoveAt(ie) does not shift entries not yet visited. i
            // is the round-robin present index, shared by all entries.
            for(int i = 0, ie = effects.Stack.Count-1; ie >= 0; --ie)
            {
                var s = effects.Stack[ie];
                // Negative counts, such as the joy items taken away, stay in the shared stack and
                // are played from the tree.
                if(s.Count < 0)
                    s.Object = TreeAnim.gameObject;
                else
                {
                    for(int si = s.Count-1; si >= 0; --si)
                    {
                        // Each unit becomes its own drop on the next present. With 3 presents, a
                        // last entry A with count 4 fills presents 0,1,2,0, leaving i at 1; an
                        // entry B with count 2 then fills 1,2. The result is A,A on present 0, and
                        // A,B on presents 1 and 2.
                        customStacks[i].Stack.Add(new PlayerItems.OnItemUpdateStack(s.ID, 1, Presents[i].gameObject, DisplayType.Drop, s.IsFirstItem));
                        i = (i+1)%Presents.Length;
                    }
                    effects.Stack.RemoveAt(ie);
                }
            }
            // Plays what is left, the removals, right away; the per-present stacks wait for
            // TakePresent.
            Tree.Player.Items.EffectDelayExecute(effects);
            
            yield return new WaitForSeconds(0.4f);

            ClickerObjectBase.PlayPuff(this.transform.position, "Confetti");

            yield return new WaitForSeconds(0.3f);

            for(int i = 0; i < Presents.Length; ++i)
            {
                // Presents open 0.2 s apart. These coroutines run on this component, so a later
                // StopAllCoroutines also cuts them.
                base.StartCoroutine(TakePresent(Presents[i], customStacks[i]));
                yield return new WaitForSeconds(0.2f);
            }
        }
        UpdateTreeImage();
    }

    IEnumerator TakePresent(ChristmasTreePresent _present, PlayerItems.EffectStack _stack)
    {
        // Waits until the lid is thrown, then releases this present's share of items.
        yield return _present.OpenUp();

        AudioController.Play("boxPick");

        Tree.Player.Items.EffectDelayExecute(_stack);

        yield return new WaitForSeconds(1f);

        // Shrinks the box to zero over 0.5 s and waits the same time before the puff and hiding
        // it.
        TweenScaleMulti.Begin(_present.gameObject, 15 / 30f, _present.transform.localScale,
            new Vector3(1.0f, 1.0f, 1.0f),
            new Vector3(1.2f, 0.9f, 1.2f),
            new Vector3(1.15f, 0.95f, 1.15f),
            new Vector3(1.1f, 1.1f, 1.1f),
            new Vector3(1f, 1f, 1f),
            new Vector3(0f, 0f, 0f));
        
        yield return new WaitForSeconds(0.5f);

        ClickerObjectBase.PlayPuff(_present.transform.position, "Puff");

        _present.gameObject.SetActive(false);
    }

    // - Обновляет визуальный показатель готовности награды
    void UpdateReward()
    {
        UpdateTreeImage();
        this.StopAllCoroutines();
        // When the reward is ready, the boxes appear one by one 0.1 s apart; otherwise they are
        // hidden with the same stagger.
        this.StartCoroutine(ShowBoxes(Tree.RewardReady));
    }

    LevelImage GetLevelInfo(int _treeLevel)
    {
        // Scans from the end, so the last entry whose TreeLevel is at or below the given level
        // wins; a level below every entry gives null.
        for(int i=Images.Length-1; i>=0; --i)
        {
            if(_treeLevel >= Images[i].TreeLevel)
                return Images[i];
        }
        return null;
    }

    void UpdateTreeImage()
    {
        LevelImage info = (GetLevelInfo(Tree.TreeLevel));
        TreeAnim.Play(Tree.RewardReady ? info.CompleteAnim.Hash : info.StayAnim.Hash);
    }

    // - Анимированное отображение и скрытие подарков
    IEnumerator ShowBoxes(bool _isVisible)
    {
        var waiter = new WaitForSeconds(0.1f);

        foreach(ChristmasTreePresent o in Presents)
        {
            o.gameObject.SetActive(_isVisible);
            yield return waiter;
        }
    }

	#endregion
}
