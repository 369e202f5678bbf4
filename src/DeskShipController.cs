/*
 * Drives a port's desk view: a row of BoatBoxes bound to the port's requests, plus the ship's
 * arrival. Init casts the entity to EntityPort, hooks ship and reward events to rebind, load or
 * hide the boxes, and wires each box's completion; OnDestroy removes the same handlers. Update
 * summons the ship once the arrival time has passed. Completing a box completes its quest and
 * tries to send the ship. Boxes are hidden while an arrival time is pending or while the port's
 * level is above the player's.
 */
using System.Collections;
using System.Linq;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Items;
using Mimenia.SDK.Tools;
using UnityEngine;
using UnityEngine.UI;


public class DeskShipController : MonoBehaviour, IEntityView
{
    public Text TimeText;
    private EntityPort port;
    private bool speedUp;
    [SerializeField] private BoatBoxes[] boatBoxes;

    private Coroutine loadBoxesRoutine;

    private void Start()
    {
        speedUp = true;
    }
    

    private void Update()
    {
        // Nothing happens until a port is bound, the player data is loaded and the player's level
        // reaches the port's level.
        if(port == null || !Player.Current.Loaded || Player.Current.level < port.Level) return;
        
        if (port.NextArriveTime > 0 && Clocks.time > port.NextArriveTime)
        {
            // Setting -1 before Summon makes this fire once per arrival, because later frames fail
            // the > 0 test.
            port.NextArriveTime = -1;
            port.Ship.Summon(null);
        }
    }

    IEnumerator SetTime()
    {
        // A single WaitForSeconds is reused for every tick; the loop ends and clears the label
        // once NextArriveTime is no longer positive.
        var sec = new WaitForSeconds(1);
        while (port.NextArriveTime > 0)
        {
            TimeText.text = Clocks.SecToTime(port.NextArriveTime - Clocks.time);
            yield return sec;
        }
		
        TimeText.text = string.Empty;
    }



    public void Init(EntityBase _base, EntityData _data)
    {
        port = _base as EntityPort;
        if (port == null) return;
        // Ship return and both reward events rebind the boxes; return and got-reward also start
        // loading them, and sending the ship hides them.
        port.OnShipReturn += Refresh;
        port.OnShipReturn += Load;
        
        port.OnShipSend += HideBoxes;
        port.OnRewardTaken += Refresh;
        port.OnGotReward += Refresh;
        port.OnGotReward += Load;
        
        foreach (var boatBox in boatBoxes)
        {
            boatBox.Owner = port;
            boatBox.OnComplete += OnComplete;
        }
        
        Refresh();
    }

    private void OnDestroy()
    {
        if (port == null) return;
        
        port.OnShipSend -= HideBoxes;
        port.OnShipReturn -= Refresh;
        port.OnShipReturn -= Load;
        port.OnRewardTaken -= Refresh;
        port.OnGotReward -= Refresh;
        port.OnGotReward -= Load;
        foreach (var boatBox in boatBoxes)
        {
            boatBox.OnComplete -= OnComplete;
        }
    }

    private void Refresh()
    {
        InitBoxes();
        // Refresh rebinds every box first, then hides them all while the ship is away.
        if (port.NextArriveTime > 0)
        {
            HideBoxes();
        }
    }
    
    private void HideBoxes()
    {
        if (port.NextArriveTime > 0)
        {
            foreach (var boatBox in boatBoxes)
            {
                boatBox.Hide();
            }
        }
    }
    
    private void OnComplete(EntityPort.Request request)
    {
        // The quest is completed before the send attempt; the puff appears only when TrySendShip
        // returns true, and its pooled instance is despawned after 4 seconds.
        Player.Current.Tasks.QuestComplete(request.BaseQuest);
        if(port.TrySendShip())
        {
            var pools = PoolManager.Pools["particles"];
            var puff = pools.Spawn("Puff");
            puff.transform.position = transform.position;
            var particles = puff.GetComponentsInChildren<ParticleSystem>(true);
            foreach (var particle in particles)
                particle.Play();
            pools.Despawn(puff,4);
        }
    }

    private void Awake()
    {
        // Each box animates a little slower by index: box 0 at 1, box 1 at 0.95, box 4 at 0.8, so
        // the boxes drift out of step.
        for (int i = boatBoxes.Length - 1; i >= 0; i--)
        {
            boatBoxes[i].MyAnimator.speed = 1 - (i * (1.0f/20));
        }
    }
    
    
    public BoatBoxes GetBox(EntityPort.Request request)
    {
        // Returns the first box whose TargetRequest equals the request, or null when none matches.
        return boatBoxes.ToList().Find(x => x.TargetRequest == request);
    }


    private void Load()
    {
        if (port.Level > Player.Current.level) return;
        
        // The routine handle is kept in loadBoxesRoutine, which LoadBoxes clears when it finishes.
        this.StartCoroutine(LoadBoxes(), ref loadBoxesRoutine);
    }
    
    IEnumerator LoadBoxes()
    {
        // Loads only as many boxes as there are requests, capped by the box count, half a second
        // apart; 3 requests and 5 boxes load boxes 0 to 2.
        int max = port.Requests.Length > boatBoxes.Length ? boatBoxes.Length : port.Requests.Length;
        
        for (var i = 0; i < max; i++)
        {
            boatBoxes[i].Load();
            yield return new WaitForSeconds(0.5f);
        }

        loadBoxesRoutine = null;
    }




    private void InitBoxes()
    {
        if(port.Level > Player.Current.level || !Player.Current.IsCurrent())
        {
            HideBoxes();
            return;
        }
        
        var cur = 0;
        var requests = port.Requests;
        foreach (var boatBox in boatBoxes)
        {
            // Boxes past the end of the request list are initialized with null.
            var request = cur < requests.Length ? requests[cur] : null;
            boatBox.Init(request);
            cur++;
        }

    }

}
