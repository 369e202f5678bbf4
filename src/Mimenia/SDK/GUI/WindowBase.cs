using System;
using System.Collections;
using UnityEngine;

namespace Mimenia.SDK.GUI
{
	/// <summary>
	/// A window made by GUIManager from its view. Open shows it (closing the other windows unless
	/// its settings say otherwise), Close plays the close animation for AnimationTime, then hides
	/// it.
	/// </summary>
	public abstract class WindowBase : GUIElement<WindowBase>
	{
		[Flags]
		public enum WindowSettings
		{
			None = 0,
			/// <summary>Closes only by its own controls: CloseAllWindows(false) and a tap on the background leave it.</summary>
			ManualCloseOnly = 1,
			/// <summary>Opens over the other windows instead of closing them.</summary>
			NoCloseallOnOpen = 2,
			/// <summary>No dark background under it.</summary>
			HideDarkBack = 4,
			TransparentBack = 8,
			VignetteBack = 16,
			/// <summary>The main UI hides while it is open.</summary>
			HideMainUI = 32,
			/// <summary>Closes when any other window opens.</summary>
			CloseByAnyOpen = 64,
			/// <summary>Layer 2 (windows without a layer flag are layer 1).</summary>
			Popup = 128,
			/// <summary>Opens as a companion of the window under it: the background stays under that one.</summary>
			Secondary = 256,
			Layer3 = 512,
			Layer4 = 1024,
		}

		public WindowSettings Settings;

		/// <summary>
		/// Length of the open and close animations; windows also spread the filling of their lists
		/// over it.
		/// </summary>
		public float AnimationTime = 0.25f;

		public bool IsOpened { get { return Opened.Contains(this); } }

		/// <summary>
		/// True while the close animation plays after Close.
		/// </summary>
		public bool isClosing { get; private set; }

		/// <summary>
		/// Set by a window while a coroutine fills it; a close stops that filling.
		/// </summary>
		protected bool isLoading;

		Coroutine closeRoutine;
		bool inOnClose;

		/// <summary>
		/// Layer 1 to 4, as AnyWindowsOpened and CallInQueue take them.
		/// </summary>
		internal int Layer
		{
			get
			{
				if ((Settings & WindowSettings.Layer4) > 0) return 4;
				if ((Settings & WindowSettings.Layer3) > 0) return 3;
				return (Settings & WindowSettings.Popup) > 0 ? 2 : 1;
			}
		}

		protected virtual void Awake()
		{
		}

		/// <summary>
		/// A window hidden from outside (its parent or its scene going away) stops counting as opened.
		/// </summary>
		protected virtual void OnDisable()
		{
			if (IsOpened) MarkClosed();
		}

		public virtual void OnOpen()
		{
		}

		public virtual void OnClose()
		{
		}

		public virtual void OnAfterClose()
		{
		}

		/// <summary>
		/// A window's own rule for opening now; false keeps it closed.
		/// </summary>
		protected virtual bool TryOpen()
		{
			return true;
		}

		/// <summary>
		/// A window's own rule for closing now; false keeps it open (Close(true) skips it).
		/// </summary>
		protected virtual bool TryClose()
		{
			return true;
		}

		/// <summary>
		/// _tryOpen asks the window's own rule; _checkOthers asks that no window that closes only by
		/// hand stands in the way of the close-all this one does on opening.
		/// </summary>
		public bool CanBeOpened(bool _tryOpen, bool _checkOthers)
		{
			if (_checkOthers && !Settings.IsNoCloseallOnOpen() && Opened.Exists(w => w != this && w.Settings.IsManualCloseOnly()))
				return false;
			return !_tryOpen || TryOpen();
		}

		/// <summary>
		/// Shows the window; true if it is open afterwards. Opening an open window does nothing more.
		/// </summary>
		public virtual bool Open()
		{
			if (IsOpened) return true;
			if (!CanBeOpened(true, false)) return false;

			GUIManager.Instance.BeforeOpen(this);
			if (closeRoutine != null) StopCoroutine(closeRoutine);
			closeRoutine = null;
			isClosing = false;

			gameObject.SetActive(true);
			transform.SetAsLastSibling();
			MarkOpened();
			OnOpen();
			GUIManager.Instance.AfterOpen(this);
			if (AnimationTime > 0f)
			{
				transform.localScale = Vector3.one * 0.8f;
				TweenScale.Begin(gameObject, AnimationTime, Vector3.one).method = UITweener.Method.EaseInOut;
			}
			return IsOpened;
		}

		/// <summary>
		/// Shows the window for an entity of the town (its building tapped); windows that show an
		/// entity take it first.
		/// </summary>
		public virtual bool Open(Entities.EntityBase _entity)
		{
			return Open();
		}

		public void Close()
		{
			Close(false);
		}

		public void Close(bool _force)
		{
			// A close asked for while the window's OnClose runs (it opens another window, which
			// closes the others) is the one already under way.
			if (!IsOpened || inOnClose) return;
			if (!_force && !TryClose()) return;

			if (isLoading)
			{
				StopAllCoroutines();
				isLoading = false;
			}
			inOnClose = true;
			try { OnClose(); }
			finally { inOnClose = false; }
			MarkClosed();
			if (GUIManager.Instance != null) GUIManager.Instance.AfterClose(this);

			if (gameObject.activeInHierarchy && AnimationTime > 0f)
				closeRoutine = StartCoroutine(CloseRoutine());
			else
				Hide();
		}

		IEnumerator CloseRoutine()
		{
			isClosing = true;
			TweenScale.Begin(gameObject, AnimationTime, Vector3.one * 0.8f).method = UITweener.Method.EaseInOut;
			yield return new WaitForSeconds(AnimationTime);
			closeRoutine = null;
			Hide();
		}

		void Hide()
		{
			isClosing = false;
			transform.localScale = Vector3.one;
			gameObject.SetActive(false);
			OnAfterClose();
		}

		public static T Open<T>() where T : WindowBase
		{
			return GUIManager.Instance.OpenWindow<T>();
		}

		/// <summary>
		/// Opens the window of type T for an entity of the town.
		/// </summary>
		public static T Open<T>(Entities.EntityBase _entity) where T : WindowBase
		{
			T window = GUIManager.Instance.GetWindow<T>();
			window.Open(_entity);
			return window;
		}

		public static void Close<T>() where T : WindowBase
		{
			GUIManager.Instance.CloseWindow<T>();
		}
	}
}
