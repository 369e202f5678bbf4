using System;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Tools;
using UnityEngine;
using UnityEngine.UI;

namespace Mimenia.SDK
{
	/// <summary>
	/// A running job's window: its name, the time left with a fill bar, and a speed-up button with
	/// its gem price; it closes when the time is up.
	/// </summary>
	public class UIProgressInterface : WindowBase
	{
		[SerializeField] Text titleText;
		[SerializeField] Text timeText;
		[SerializeField] ExpSlider progress;
		[SerializeField] Button speedUpButton;
		[SerializeField] Text priceText;
		[SerializeField] Button closeButton;

		long finishTime;
		int duration;
		Action onSpeedUp;
		Func<int> price;

		protected override void Awake()
		{
			closeButton.onClick.AddListener(Close);
			speedUpButton.onClick.AddListener(() =>
			{
				if (onSpeedUp != null) onSpeedUp();
			});
		}

		/// <summary>
		/// Shows a job that ends at _finishTime (Clocks time) and lasts _duration seconds in all;
		/// without _price, the speed-up costs the game's price for the time left.
		/// </summary>
		public void Open(long _finishTime, int _duration, string _title, Action _onSpeedUp, Func<int> _price = null)
		{
			finishTime = _finishTime;
			duration = _duration;
			onSpeedUp = _onSpeedUp;
			price = _price;
			titleText.text = _title;
			if (!Open()) return;
			Clocks.OnTick -= Tick;
			Clocks.OnTick += Tick;
			Tick();
		}

		/// <summary>
		/// Shows the running job of an entity.
		/// </summary>
		public override bool Open(Entities.EntityBase _entity)
		{
			Open(new[] { _entity.GetData<Entities.ComponentJobQueueData>() }, true);
			return IsOpened;
		}

		/// <summary>
		/// Shows the running job of the first of _targets, or, with _autoMainTarget, the one that
		/// ends first; its speed-up pays gems and ends it at once.
		/// </summary>
		public void Open(Entities.ComponentJobQueueData[] _targets, bool _autoMainTarget)
		{
			Entities.ComponentJobQueueData main = null;
			foreach (Entities.ComponentJobQueueData target in _targets)
			{
				if (target == null || !target.GotJob()) continue;
				if (main == null || (_autoMainTarget && target.GetCurrentJob().Timer < main.GetCurrentJob().Timer))
					main = target;
				if (!_autoMainTarget) break;
			}
			if (main == null) return;
			Entities.EntityJob job = main.GetCurrentJob();
			Open(Clocks.time + (long)Math.Ceiling(job.Timer), (int)job.Recipe.Time, main.Entity.EntityData.name.Localize(), () =>
			{
				Payment.Pay(new Items.Item(main.Entity.Player.Items.Gems.id, GamePricing.SpeedUpPrice(main)), Plugins.StatisticTag.JOB_SPEED_UP, () =>
				{
					main.DoCurrentJob();
					Close();
				}, null, main.Entity.ViewGameObject);
			}, () => GamePricing.SpeedUpPrice(main));
		}

		void Tick()
		{
			long left = Math.Max(0, finishTime - Clocks.time);
			if (left == 0)
			{
				Close();
				return;
			}
			progress.value = duration > 0 ? 1f - (float)left / duration : 1f;
			timeText.text = Clocks.SecToTime(left);
			priceText.text = (price != null ? price() : GamePricing.SpeedUpPrice(left)).ToString();
		}

		public override void OnClose()
		{
			Clocks.OnTick -= Tick;
		}
	}
}
