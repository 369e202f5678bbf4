/*
 * Presents an EntityTrader on the map. Init ties the view to the trader's events, and each event
 * restarts an animation, refreshes the coin bubble or fills the sprite slots with icons of the
 * items on sale. OnDestroy removes the same handlers, including the tap handler when CollectOnTap
 * is set, so the trader keeps no reference to a destroyed view. Animations go through
 * PlayAnimLater, which waits one frame and lets only the latest request play.
 */
using Mimenia.SDK.Serialization;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class EntityTraderView : MonoBehaviour, IEntityView
{
    public UnityEngine.Animator[] Animators;
    public UnityEngine.SpriteRenderer[] Images;
    public UnityEngine.SpriteRenderer[] ImagesSpecial;

    private EntityTrader trd = null;

    private bool isIdle{ get; set; }

    public bool CollectOnTap = true;

    /// <summary>
    /// Fills the arrays when the component is added or reset in the editor. Only empty sprite
    /// renderers named "regular" or "special" are taken as icon slots.
    /// </summary>
    private void Reset(){
        Animators = GetComponentsInChildren<Animator>( true);
        Images = System.Array.FindAll( GetComponentsInChildren<SpriteRenderer>( true), t => t.sprite == null && t.name == "regular" );
        ImagesSpecial = System.Array.FindAll( GetComponentsInChildren<SpriteRenderer>( true), t => t.sprite == null && t.name == "special" );
    }

    public void Init( Mimenia.SDK.Entities.EntityBase _base, EntityData _data )
    {
        trd = _base as EntityTrader;
        // Any other entity type leaves the view unbound.
        if( trd == null ) return;

        trd.OnSend += OnSend;
        trd.OnAvailable += OnAvailable;
        trd.OnItemUpdate += RefreshSoldItems;
        trd.OnGotReward += CheckRewards;
        trd.OnRewardReady += CheckRewards;

        if( CollectOnTap )
            trd.GetData<Mimenia.SDK.Entities.ComponentMapObjectData>().OnSelectFirst += DoCollect;

        // An earlier SetIdle(false) keeps the idle "off" state instead of the availability state.
        if( !isIdle )
            PlayAnimLater( trd.IsAvailable ? "on" : "off" );

        CheckRewards( null );
    }

    void OnDestroy()
    {
        if( trd == null ) return;

        trd.OnSend -= OnSend;
        trd.OnAvailable -= OnAvailable;
        trd.OnItemUpdate -= RefreshSoldItems;
        trd.OnGotReward -= CheckRewards;
        trd.OnRewardReady -= CheckRewards;

        if( CollectOnTap )
            trd.GetData<Mimenia.SDK.Entities.ComponentMapObjectData>().OnSelectFirst -= DoCollect;

        trd = null;
    }

    public void SetIdle( bool active )
    {
        if( !active )
        {
            PlayAnimLater( "off" );
            isIdle = true;
        }else
        {
            PlayAnimLater( "on" );
            isIdle = false;
        }
    }

    /// <summary>
    /// This is the tap handler. It collects only when a reward is pending and the trader is
    /// available, returning GetReward's result, and otherwise returns false.
    /// </summary>
    private bool DoCollect( bool _b ){
        if( trd.IsPendingReward && trd.IsAvailable ){
            return trd.GetReward();
        }
        return false;
    }

    private void OnAvailable(){
        FestivalFireworks.Play();
        PlayAnimLater( "end" );
        CheckRewards( null );
    }

    void CheckRewards( Mimenia.SDK.Items.Item _item )
    {
        // Hiding first keeps at most one coin bubble; it is shown again only while a reward is
        // pending.
        Bubbles.Hide( trd.BubbleNode, "coin", 0f );
        if( trd.IsPendingReward )
            Bubbles.ShowCustom( trd.BubbleNode, "coin", new Bubble[]{ Bubbles.BDrop( ItemDatabase.instance.basicCurrency.icon ) } );

        RefreshSoldItems();
    }

    void RefreshSoldItems()
    {
        var sold = trd.GetItemsBeeingSold();
        if( sold == null || sold.Count == 0)
        {
            for( int i = Images.Length-1; i>=0;i-- )
                Images[i].sprite = null;

            for( int i = ImagesSpecial.Length - 1; i >= 0; i-- )
                ImagesSpecial[i].sprite = null;
        }else{
            // Works on a copy, so items can be drawn out without touching the trader's list.
            List<Mimenia.SDK.Items.Item> templist = new List<Mimenia.SDK.Items.Item>( sold.Count );
            templist.AddRange( sold );

            Sprite icon = null;

            // The first item sold with a speed-up goes to the special slots and leaves the pool.
            // Breaking right after Remove stops the loop over the changed list.
            foreach( var I in templist )
            {
                var it = I as EntityTrader.ItemTimed;
                if( it != null && it.UsedSpeedUp )
                {
                    icon = it.Data.icon;
                    templist.Remove( I );
                    break;
                }
            }

            foreach( var I in ImagesSpecial )
                I.sprite = icon;

            // Regular slots draw random items without repeats until the pool runs out, then refill
            // from the whole sold list, the speed-up item included. For example, with A and a
            // sped-up B and three slots, the first slot gets A and the other two draw from A and
            // B.
            for(int i = Images.Length - 1; i >= 0; i-- )
            {
                if( templist.Count == 0 )
                    templist.AddRange( sold );

                int index = Random.Range( 0, templist.Count );
                var it = templist[index];
                templist.RemoveAt( index );
                Images[i].sprite = it.Data.icon;
            }
        }
    }

    private void OnSend(){
        PlayAnimLater( "start" );
        RefreshSoldItems();
    }

    private void PlayAnimLater( string _animName )
    {
        // Stopping first cancels a pending request, so of several calls in one frame only the last
        // one plays.
        StopAllCoroutines();
        StartCoroutine( PlayAnimLaterRoutine( _animName ) );
    }

    private IEnumerator PlayAnimLaterRoutine( string _animName )
    {
        yield return null;
        foreach( var R in Animators )
            R.Play( _animName );
    }
}
