/*
 * Runs a level-gated dock whose ship alternates between docking with requests and sailing away.
 * ShipReturn raises OnShipReturn, whose handler generates new requests and sets NextArriveTime to
 * now plus CooldownIn. A coroutine on the view object polls the clock, and when that time passes
 * SendShip sets a CooldownOut wait, after which the ship is summoned back into ShipReturn. IsTask
 * tells the coroutine which of the two waits is running, and both are saved along with the
 * requests.
 */
using System;
using System.Collections;

using System.Collections.Generic;
using UnityEngine;
using Mimenia.SDK;
using Mimenia.SDK.Items;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Missions;
using Mimenia.SDK.Quests;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Tools;
using Request = EntityPort.Request;



[RequireComponent(typeof(ComponentMapObject))] 
	public class EntityWharf : EntityBase, Mimenia.SDK.Plugins.PushNotifications.ISender
	{
		/// <summary>
		/// Уровень, необходимый для открытия пристани
		/// </summary>
		public int RequiredLevel = 1;
		/// <summary>
		/// Заявки на корабле
		/// </summary>
		public EntityPort.Request[] Requests = new EntityPort.Request[0];

		#region STATIC
		#endregion

		#region GET/SET
        /// <summary>
        /// Ссылка на корабль
        /// </summary>
        public Vehicle Vehicle { get; private set; }
	    /// <summary>
	    /// Доступна ли пристань по уровню
	    /// </summary>
	    public bool IsUnlocked
	    {
	        // Same test as IsAvailible: with RequiredLevel 1 a level 1 player has the dock open,
	        // and with RequiredLevel 2 it stays closed.
	        get { return Player.level >= RequiredLevel; }
	    }
		[SerializeField] int requestCount;
		/// <summary>
		/// Количество заявок на корабле
		/// </summary>
		public int RequestCount { get { return requestCount; } }
		[Tooltip("Генератор заказов доски"), IdAttribute(typeof(TaskDatabase))]
    	[SerializeField] int taskGenerator;
		/// <summary>
		/// Данные задания генератора
		/// </summary>
		public TaskData TaskGenerator 
		{
			get 
			{ 
				return TaskDatabase.instance [this.taskGenerator];
			}
		}

		/// <summary>
		/// Количество отправленных кораблей
		/// </summary>
		[NonSerialized] public int SendCount;
		/// <summary>
		/// Evaluated with C = SendCount; the default formula gives 60 seconds at 0 sends, 660 at
		/// 10, and the 18000 cap from 299 sends on.
		/// </summary>
		[SerializeField][ExpressionArgument("C", 0, "Суммарное количество отправленных кораблей")]
        Expression cooldownOut = new Expression("min( 60 + C * 60, 18000)");

		/// <summary>
		/// Wait time [seconds] from sending a ship to the arrival.
		/// </summary>
		/// <value>The cooldown out.</value>
		public int CooldownOut { get { return cooldownOut.EvaluateToInt(new Expression.Arg("C", SendCount)); } }

        [SerializeField][ExpressionArgument("C", 0, "Суммарное количество отправленных кораблей")]
		Expression cooldownIn = new Expression("min( 60 + C * 60, 18000)");

        /// <summary>
        /// Wait time [seconds] from the arrival to sending a new ship.
        /// </summary>
        /// <value>The cooldown in.</value>
		public int CooldownIn { get { return cooldownIn.EvaluateToInt(new Expression.Arg("C", SendCount)); } }


		/// <summary>
		/// Время прибытия корабля
		/// </summary>
		[NonSerialized] public long NextArriveTime;
		/// <summary>
		/// Left time [seconds] till arrival.
		/// </summary>
		/// <value>The seconds till arrival.</value>
		public int SecondsTillArrival { get { return NextArriveTime > 0 ? Mathf.Max( 0, (int)(this.NextArriveTime - Clocks.time) ): 0; } }
		
		#endregion

		#region DELEGATES
		/// <summary>
		/// Сгенерированы новые заявки
		/// </summary>
		public event Action OnGenerate;
		/// <summary>
		/// Выполнена заявка
		/// </summary>
		public event Action<Request> OnRequestComplete;
		/// <summary>
		/// Корабль отправлен
		/// </summary>
		public event Action OnShipSend;
		/// <summary>
		/// Награда получена
		/// </summary>
		public event Action OnGotReward;
		#endregion



		#region CACHE
		/// <summary>
		/// Летающий корабль у пристани
		/// </summary>
		/// <value>The ship.</value>
		public FlyingShip Ship { get; private set; }

	    /// <summary>
	    /// Доступность пристани по уровню
	    /// </summary>
	    /// <value><c>true</c> if this instance is availible; otherwise, <c>false</c>.</value>
	    public bool IsAvailible { get { return this.RequiredLevel <= Player.level; } }

	    /// <summary>
	    /// True while the ship is docked; at the end of a wait, true means send the ship and false
	    /// means summon it back.
	    /// </summary>
	    public bool IsTask { get; set; }

		#endregion
       
        protected override void Init()
        {
            base.Init ();
			
			
            ComponentMapObjectData data = GetData<ComponentMapObjectData>();
			data.IsDraggable = false;
            data.OnSelectFirst += OnSelect;
        }

        /// <summary>
        /// Below RequiredLevel it shows the required level as floating text and returns false
        /// instead of opening the window.
        /// </summary>
        public bool OnSelect(bool isCurrent)
        {
			if (!isCurrent) return false;

		    if ( RequiredLevel > Player.level )
		    {
                SoaringText.instance.Init( RequiredLevel );
		        return false;
		    }

		    WindowBase.Open<UIWharf>(this);
		    return true;
			

    	}

		public bool HaveCompleteQuests()
		{
			foreach(Request reward in Requests)
			{
				if(reward.IsComplete) return true;
			}
			return false;
		}

		public event Action OnRewardTaken;
		/// <summary>
		/// Получить награду за выполненые заявки доски
		/// </summary>
		public bool TakeRewards() {
			// Rewards of every request are gathered into one list so the capacity check covers the
			// whole payout at once.
			var items = new List<Item>();
			foreach(Request reward in Requests) 
			{
				PlayerItems.AddItemsToListWithoutDuplicates(reward.Rewards, items);
			}
			if (!Player.Items.CanAddItems(items.ToArray(), ProcessMethod.Reject))
			{
				return false;
			}

			// Experience of all non-null requests is summed into one item and added after the
			// check, so it plays no part in that check.
			var ei = new Item(Player.Items.Experience.id,0);
			foreach (var quest in this.Requests) if (quest != null) ei += quest.ExpReward;
			items.Add(ei);
			// Drops the items from the ship's object, so Ship must be set, which is only the case
			// while the view is enabled.
			Player.Items.AddItems(items.ToArray(), Ship.gameObject, StatisticTag.RECIPE, ProcessMethod.NoCheck, DisplayType.Drop);
			this.OnRewardTaken.Execute();
            return true;
		}
		
		public override void Destroy(bool _isClearing = false, bool _removeViewObject = true)
		{
            base.Destroy (_isClearing, _removeViewObject);
		}
		
	    public bool IsAllCompleted()
	    {
            foreach ( Request request in Requests) 
	        {
	            if ( !request.IsComplete ) return false;
	        }
            return true;
	    }

		/// <summary>
		/// Does nothing while locked; otherwise it clears NextArriveTime and replaces all requests
		/// with RequestCount new quests from the generator.
		/// </summary>
		public void Generate()
		{
		    if ( !IsAvailible ) return;
			this.NextArriveTime = 0;

			Requests = new Request[this.RequestCount];
			for (int i = 0; i < Requests.Length; i++)
			{
				QuestInfo quest = this.Player.Tasks.AddQuest (TaskGenerator);
				Requests [i] = new Request (quest);
			}
			this.OnGenerate.Execute();
		}

        /// <summary>
        /// SendCount rises first, so with the default formula the first send uses C = 1 and waits
        /// 120 seconds; clearing IsTask makes the next expiry summon the ship.
        /// </summary>
        void SendShip()
        {
            SendCount++;
            NextArriveTime = Clocks.time + CooldownOut;
            Ship.ReturnTime = NextArriveTime;
			Ship.Send(null);
            this.OnShipSend.Execute();
			IsTask = false;
			StartWaitTimer();
        }

		/// <summary>
        /// Ускорить прибытие корабля к пристани
		/// </summary>
		/// <returns>успешность ускорения</returns>
        public bool SpeedUp()
        {     
				if (SecondsTillArrival <= 0)
					return false;
				// Moving the arrival to now keeps the state right even with no ship: the next
				// OnViewEnable finds the time passed and calls Ship.SpeedUp.
				NextArriveTime = Clocks.time;
			if(Ship != null)
				Ship.SpeedUp(ShipReturn);
				// Stopping the coroutine keeps it from also summoning or sending the ship once the
				// clock passes the new arrival time.
				StopWaitTimer ();
				return true;
		}

		Coroutine waitRoutine;

		/// <summary>
		/// Stops the wait timer.
		/// </summary>
		void StopWaitTimer()
		{
			// The coroutine runs on the view object, so it can only be stopped while that object
			// exists; the handle is dropped either way.
			if(waitRoutine != null && ViewObject != null ) 
				ViewObject.StopCoroutine(waitRoutine);
			waitRoutine = null;
		}

		/// <summary>
		/// Startes the wait timer.
		/// </summary>
		void StartWaitTimer()
		{
			if(ViewObject == null) 
				return;
			if(waitRoutine != null) 
				ViewObject.StopCoroutine(waitRoutine);
			waitRoutine = ViewObject.StartCoroutine(RWaitForTime ());
		}



        IEnumerator RWaitForTime()
		{
			// The one-frame delay lets ShipReturn set IsTask after its handler starts this timer
			// and before the flag is read.
			yield return null;
			WaitForSeconds waiter = new WaitForSeconds( 1);
			while (Clocks.time < NextArriveTime)
				yield return waiter;
			waitRoutine = null;
			// IsTask false means the ship is away, so it is summoned and ShipReturn runs on
			// arrival; true starts the next voyage.
			if(!IsTask)
            Ship.Summon(ShipReturn);
			else
			SendShip();
		}


		protected override void OnViewEnable ()
		{
            base.OnViewEnable ();
			Ship = this.ViewObject.GetComponentInChildren<FlyingShip>();
				this.OnGotReward += Ship.StopRewardEffect;

				if (IsAvailible)
				{
					// A passed arrival time, including a never-set 0, brings the ship back at once
					// instead of resuming the wait.
					if (Clocks.time > NextArriveTime)
						Ship.SpeedUp(ShipReturn);
					else 
					StartWaitTimer();
					// Removed before subscribing, so repeated enables keep a single handler.
					this.OnShipReturn -= HandleShipReturn;
					this.OnShipReturn += HandleShipReturn;
				}
				this.OnRequestComplete += TryTakeReward;
		}
				/// <summary>
				/// Generate clears NextArriveTime, so the docked wait must be set after it:
				/// returning at time 1000 with SendCount 1 gives 1000 + 120 = 1120.
				/// </summary>
				private void HandleShipReturn() {
					this.Generate(); this.NextArriveTime = Clocks.time + CooldownIn; this.StartWaitTimer();
				}
				private void TryTakeReward( Request obj) {
					if( IsAllCompleted() ) WindowBase.Open<UIWharfGift>();
				}
        /// <summary>
        /// Корабль доплыл до пристани 
        /// </summary>
        public void ShipReturn()
        {
			// Checked before the handlers replace the batch, so the effect reflects the requests
			// the ship came back for.
			if(HaveCompleteQuests())
				Ship.PlayRewardEffect();
			if(OnShipReturn != null) this.OnShipReturn();
			IsTask = true;
        }
		/// <summary>
		/// Ship is cleared and the timer stopped here; OnViewEnable looks the ship up again.
		/// </summary>
		protected override void OnViewDisable ()
		{
			OnGotReward -= Ship.StopRewardEffect;
			Ship = null;
			StopWaitTimer ();
		}

		/// <summary>
		/// Сохранение данных
		/// </summary>
		/// <returns>The serialize.</returns>
		public override JsonObject Serialize()
		{
			// The arrival time goes under "a" only when positive and IsTask under "d" only when
			// true; Deserialize reads missing keys back as 0 and false.
			var dataJO = base.Serialize();
			var rJA = new JsonArray(this.Requests.Length);
			foreach(var request in this.Requests)
				rJA.Add(request.Serialize());
			dataJO["r"] = rJA;
			dataJO["s"] = this.SendCount;
			if (this.NextArriveTime > 0) dataJO["a"] = this.NextArriveTime;
			if (this.IsTask) dataJO["d"] = true;
			
			return dataJO;
		}

		public override void Deserialize (JsonObject _data)
		{
			base.Deserialize (_data);
			this.NextArriveTime = JSONHelper.Get(_data, "a", 0L);
			this.IsTask = JSONHelper.Get(_data, "d", false);
			
			this.SendCount = JSONHelper.Get(_data, "s", 0);
			// Without saved requests a batch is generated, only for an unlocked dock, and this
			// also resets NextArriveTime to 0.
			var rJA = JSONHelper.Get<JsonArray>(_data, "r", null);
			if (rJA != null)
			{
				this.Requests = new Request[rJA.Count];
				for ( int i = rJA.Count - 1; i >= 0; i--)
					this.Requests[i] = new Request((JsonObject)rJA[i], this.Player);
			}
			else 
			{
				this.Requests = new Request[0];
				this.Generate();
			}
		}

		/// <summary>
		/// Schedules a notice after the remaining seconds while an arrival is pending, for example
		/// 300 when the ship is due in five minutes; otherwise returns null.
		/// </summary>
		public Mimenia.SDK.Plugins.PushNotifications.Message PushMessage()
		{
			var t = SecondsTillArrival;
			if (this.SecondsTillArrival > 0)
				return new Mimenia.SDK.Plugins.PushNotifications.Message("port", t, "NOTIF_PORT" );

			return null;
		}

		public Action OnShipReturn;

	}
