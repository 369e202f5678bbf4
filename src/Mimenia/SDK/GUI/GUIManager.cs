using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Mimenia.SDK.GUI
{
	/// <summary>
	/// The root of the UI. Makes each window from its view "UI/&lt;window type name&gt;" under itself
	/// the first time it is asked for, keeps the background under the top window, and runs queued
	/// calls once no window of the layers they wait for is open.
	/// </summary>
	public class GUIManager : MonoBehaviour
	{
		public enum SpriteMode { Normal, Additive, Grayscale }

		const string ViewPath = "UI/";

		public static GUIManager Instance { get; private set; }
		public static Canvas Canvas { get; private set; }

		public static bool isLandscape { get { return Screen.width >= Screen.height; } }

		/// <summary>
		/// Raised when the screen turns between landscape and portrait.
		/// </summary>
		public static event Action OnDimentionChangeGlobal;
		public static event Action<WindowBase> OnWindowOpened;

		class QueuedCall
		{
			public Action Call;
			public bool[] Layers;
		}

		[Tooltip("Windows the scene holds from the start: they wake before the player loads")]
		[SerializeField] string[] sceneWindows = new string[0];

		readonly Dictionary<Type, WindowBase> windows = new Dictionary<Type, WindowBase>();
		readonly List<QueuedCall> queue = new List<QueuedCall>();
		bool wasLandscape;
		bool vignetteShown;

		void Awake()
		{
			Instance = this;
			Canvas = GetComponent<Canvas>();
			wasLandscape = isLandscape;
			WindowBase.Opened.Clear();
			WindowBase.Create = GetWindow;
			UIEventManager.SetUIVisible(true);
			foreach (string window in sceneWindows)
				GetWindow(Type.GetType(window));
		}

		void OnDestroy()
		{
			if (Instance == this) Instance = null;
		}

		void Update()
		{
			if (wasLandscape != isLandscape)
			{
				wasLandscape = isLandscape;
				if (OnDimentionChangeGlobal != null) OnDimentionChangeGlobal();
			}
			while (queue.Count > 0 && !AnyWindowsOpened(queue[0].Layers))
			{
				var call = queue[0];
				queue.RemoveAt(0);
				call.Call();
			}
		}

		public T GetWindow<T>() where T : WindowBase
		{
			return (T)GetWindow(typeof(T));
		}

		public WindowBase GetWindow(Type _type)
		{
			WindowBase window;
			if (windows.TryGetValue(_type, out window) && window != null) return window;

			var view = Resources.Load<GameObject>(ViewPath + _type.Name);
			if (view == null)
			{
				Debug.LogError("No view " + ViewPath + _type.Name);
				return null;
			}
			var go = Instantiate(view, transform, false);
			go.name = view.name;
			window = (WindowBase)go.GetComponent(_type);
			go.SetActive(false);
			windows[_type] = window;
			WindowBase.Register(window);
			return window;
		}

		public T OpenWindow<T>() where T : WindowBase
		{
			T window = GetWindow<T>();
			window.Open();
			return window;
		}

		public void OpenWindowQueued<T>(bool _layer1 = true, bool _layer2 = true, bool _layer3 = true, bool _layer4 = true) where T : WindowBase
		{
			CallInQueue(() => OpenWindow<T>(), _layer1, _layer2, _layer3, _layer4);
		}

		/// <summary>
		/// Runs the call now if no window of the given layers is open and no call waits before it,
		/// otherwise once that is so.
		/// </summary>
		public void CallInQueue(Action _call, bool _layer1 = true, bool _layer2 = true, bool _layer3 = true, bool _layer4 = true)
		{
			var layers = new[] { _layer1, _layer2, _layer3, _layer4 };
			if (queue.Count == 0 && !AnyWindowsOpened(layers))
				_call();
			else
				queue.Add(new QueuedCall { Call = _call, Layers = layers });
		}

		public void CloseWindow<T>() where T : WindowBase
		{
			WindowBase window;
			if (windows.TryGetValue(typeof(T), out window) && window != null) window.Close();
		}

		/// <summary>
		/// Closes the open windows; unless forced, those that close only by hand stay.
		/// </summary>
		public void CloseAllWindows(bool _force)
		{
			foreach (var window in WindowBase.Opened.ToArray())
			{
				if (_force || !window.Settings.IsManualCloseOnly()) window.Close(_force);
			}
		}

		/// <summary>
		/// A locked area was picked on the map: the window to open it shows its price.
		/// </summary>
		public void OnAreaSelect(Area _area)
		{
			UIExtendBigAreaInterface.Show(_area);
		}

		public static bool IsWindowOpened<T>() where T : WindowBase
		{
			return WindowBase.Opened.Exists(w => w is T);
		}

		public bool AnyWindowsOpened(bool _layer1 = true, bool _layer2 = true, bool _layer3 = true, bool _layer4 = true)
		{
			return AnyWindowsOpened(new[] { _layer1, _layer2, _layer3, _layer4 });
		}

		bool AnyWindowsOpened(bool[] _layers)
		{
			return WindowBase.Opened.Exists(w => w != null && _layers[w.Layer - 1]);
		}

		public static void ToggleSpriteMode(Image[] _images, SpriteMode _mode)
		{
			var material = Materials.Get(_mode == SpriteMode.Normal ? MaterialType.UINormal : _mode == SpriteMode.Additive ? MaterialType.UIAdditive : MaterialType.Grayscale);
			foreach (var image in _images)
			{
				if (image != null) image.material = material;
			}
		}

		/// <summary>
		/// Opening a window closes the others, unless it opens over them; those that close only by
		/// hand stay, and those that close on any open go anyway.
		/// </summary>
		internal void BeforeOpen(WindowBase _window)
		{
			foreach (var other in WindowBase.Opened.ToArray())
			{
				if (other == _window) continue;
				if (other.Settings.IsCloseByAnyOpen() || (!_window.Settings.IsNoCloseallOnOpen() && !other.Settings.IsManualCloseOnly()))
					other.Close();
			}
		}

		internal void AfterOpen(WindowBase _window)
		{
			RefreshBack();
			if (OnWindowOpened != null) OnWindowOpened(_window);
		}

		internal void AfterClose(WindowBase _window)
		{
			RefreshBack();
		}

		/// <summary>
		/// The background goes under the top open window that wants one, the vignette shows while a
		/// window asks for it, and the main UI hides while a window asks for that.
		/// </summary>
		void RefreshBack()
		{
			var opened = WindowBase.Opened;
			var top = opened.FindLast(w => !w.Settings.IsHideDarkBack() && (w.Settings & WindowBase.WindowSettings.Secondary) == 0);
			if (WindowBackground.Instance != null)
			{
				if (top != null) WindowBackground.Show(top, top.Settings.IsTransparentBack());
				else WindowBackground.Close();
			}
			bool vignette = opened.Exists(w => w.Settings.IsVignetteBack());
			if (vignette != vignetteShown)
			{
				vignetteShown = vignette;
				if (vignette) GUIVignette.Show();
				else GUIVignette.Hide();
			}
			UIEventManager.SetUIVisible(!opened.Exists(w => w.Settings.IsHideMainUI()));
		}
	}
}
