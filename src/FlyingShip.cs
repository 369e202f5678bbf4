/*
 * Ship vehicle bound to a port: tapping it selects the port, and path callbacks switch it between
 * the outward and the return legs. Awake registers the static instance and a player-loaded handler
 * that reruns Start, which stops the reward effect. OnDestroy drops the port and removes that
 * handler.
 */
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using UnityEngine;
using UnityEngine.EventSystems;

public class FlyingShip : Vehicle, IEntityView, IClickable
{
	public static FlyingShip instance;
	
	
	[SerializeField] protected ParticleSystem RewardEffect;
	
	
	public float defaultSpeed = 5;
	public float speedUpSpeed = 10;

	private EntityPort port;

	
	protected virtual EntityPort Port
	{
		get { return port; }

		set { port = value; }
	}

	


	/// <summary>
	/// Reads Port without a check, so it assumes Init has bound a port.
	/// </summary>
	public override bool unlocked { get { return Port.Level <= Player.Current.level; } }


	protected override void Awake()
	{
		base.Awake();

		Player.OnAfterLoaded += PlayerOnOnAfterLoaded;
		
		instance = this;
		
	}

	
	
	public void Init(EntityBase _base, EntityData _data)
	{
		Port = _base as EntityPort;
		
	}


	public void PlayRewardEffect()
	{
		RewardEffect.Play();
	}

	public void StopRewardEffect()
	{
		RewardEffect.Stop();
	}
	

	

	

	protected void OnDestroy()
	{
		Port = null;
		Player.OnAfterLoaded -= PlayerOnOnAfterLoaded;
	}

	private void PlayerOnOnAfterLoaded(Player player, bool b)
	{
		if(b) Start();
	}


	protected override void Start()
	{
		base.Start();

		RewardEffect.Stop();
	}


	public void OnTap()
	{
		// Taps are ignored unless the active player is current, a port is bound, and the ship is
		// both available and unlocked.
		if (!Player.Active.IsCurrent() || Port == null)
		{
			return;
		}
		
		if(!available || !unlocked) return;
		
        Port.OnSelect(true);
	}


	protected override void PathBegin(PathData _data)
	{
		ToggleWiggle(false);
		ToggleTilt(false);
		base.PathBegin(_data);
	}
	
	protected override void PathDone(PathData _data)
	{
		speed = defaultSpeed;
		ToggleWiggle(true);
        
		// When IsGoingBack is set, the ship becomes unavailable and the going-back and reversed
		// flags are cleared. Otherwise it becomes available, OnReturn runs and the collider is
		// enabled again for taps.
		available = !IsGoingBack;
		if (!available)
		{
			IsGoingBack = false;
			IsPathReversed = false;
		}
		else
		{
			OnReturn();
			collider.enabled = true;
		}
	}


	public void SpeedUp(EventHandler onReturn = null)
	{
		speed = speedUpSpeed;
		// SpeedUp restarts the ship from the first path node at the faster speed before summoning
		// it; PathDone later restores defaultSpeed.
		gameObject.transform.position = path.nodes[0].position;
		Summon(onReturn);
		ReturnTime = -1;
	}




}
