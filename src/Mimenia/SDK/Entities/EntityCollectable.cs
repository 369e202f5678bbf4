using System;
using System.Collections;
using System.Collections.Generic;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Plugins;

namespace Mimenia.SDK.Entities
{
	/// <summary>
	/// Something on the map cleared or harvested with a tool (its filter's "tool", ItemRequired),
	/// in "lives" stages: each collect takes one tool of the player's (or one paid for) and a life,
	/// plays the collect animations, and the last one removes it.
	/// </summary>
	[UnityEngine.RequireComponent(typeof(ComponentAnimator), typeof(ComponentFilter))]
	public class EntityCollectable : EntityBase
	{
		/// <summary>
		/// Asked at each collect for an animation to play (null: none).
		/// </summary>
		public static event Func<EntityCollectable, IEnumerator> OnCollectAnimation;

		/// <summary>
		/// Told each collect, with true when it took the last life.
		/// </summary>
		public static event Func<EntityCollectable, bool, bool> OnCollect;

		/// <summary>
		/// This entity's own collect animations.
		/// </summary>
		protected Func<EntityCollectable, IEnumerator> onCollectAnimation;

		protected ComponentAnimatorData anims;

		public ItemData ItemRequired { get; private set; }

		public int LivesMax { get; private set; }

		/// <summary>
		/// The stages left (-1 until the entity is made ready).
		/// </summary>
		public int Lives { get; protected set; }

		public virtual bool IsCollectable
		{
			get { return Lives > 0 && ItemRequired != null; }
		}

		public EntityCollectable()
		{
			Lives = -1;
		}

		protected override void Init()
		{
			base.Init();
			anims = GetData<ComponentAnimatorData>();
			ItemRequired = EntityData.GetValue<ItemData>("tool", null);
			LivesMax = EntityData.GetValue("lives", 1);
			if (Lives < 0)
			{
				Lives = LivesMax;
			}
			ComponentMapObjectData map = GetData<ComponentMapObjectData>();
			if (map != null)
			{
				map.OnSelectFirst += OnSelect;
			}
		}

		/// <summary>
		/// A tap opens its window, where its tool is dragged onto it.
		/// </summary>
		protected virtual bool OnSelect(bool _isSelf)
		{
			if (!_isSelf || !IsCollectable)
			{
				return false;
			}
			OpenWindow();
			return true;
		}

		/// <summary>
		/// The clearing window, UIGarbageInterface.
		/// </summary>
		protected virtual void OpenWindow()
		{
			GUIManager.Instance.GetWindow<UIGarbageInterface>().Open(this);
		}

		/// <summary>
		/// Takes a life for one ItemRequired of the player's, or, _paid, for one paid for already;
		/// false when nothing is left to collect or the player lacks the tool.
		/// </summary>
		public bool Collect(bool _paid)
		{
			if (!IsCollectable)
			{
				return false;
			}
			if (!_paid && !Player.Items.RemoveItem(ItemRequired.id, 1, ViewGameObject, StatisticTag.ITEM_BREAK))
			{
				return false;
			}
			Lives--;
			CollectLivesChange();
			if (OnCollect != null)
			{
				foreach (Func<EntityCollectable, bool, bool> handler in OnCollect.GetInvocationList())
				{
					handler(this, Lives == 0);
				}
			}
			return true;
		}

		/// <summary>
		/// A life was taken: the collect animations play, and with no life left the entity goes
		/// once they end.
		/// </summary>
		protected virtual void CollectLivesChange()
		{
			var animations = new List<IEnumerator>();
			foreach (Func<EntityCollectable, IEnumerator> source in new[] { onCollectAnimation, OnCollectAnimation })
			{
				if (source == null) continue;
				foreach (Func<EntityCollectable, IEnumerator> handler in source.GetInvocationList())
				{
					IEnumerator animation = handler(this);
					if (animation != null) animations.Add(animation);
				}
			}
			Controller.StartCoroutine(CollectRoutine(animations));
		}

		private IEnumerator CollectRoutine(List<IEnumerator> _animations)
		{
			var running = _animations.ConvertAll(_a => Controller.StartCoroutine(_a));
			foreach (UnityEngine.Coroutine animation in running)
			{
				yield return animation;
			}
			if (Lives == 0 && Controller != null)
			{
				Destroy();
			}
		}

		/// <summary>
		/// Takes every life at once, with no tool and no animation: the entity is cleared and goes.
		/// </summary>
		public void ForceLivesRemove()
		{
			Lives = 0;
			Destroy();
		}

		public override JsonObject Serialize()
		{
			JsonObject data = base.Serialize();
			if (Lives < LivesMax)
			{
				data["lv"] = Lives;
			}
			return data;
		}

		public override void Deserialize(JsonObject _data)
		{
			base.Deserialize(_data);
			Lives = JSONHelper.Get(_data, "lv", LivesMax);
		}
	}
}
