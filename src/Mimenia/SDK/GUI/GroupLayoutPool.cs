using System.Collections.Generic;
using UnityEngine;

namespace Mimenia.SDK.GUI
{
	/// <summary>
	/// Copies of one template under a layout group: element i is made the first time it is asked
	/// for and kept for reuse; the template itself stays hidden.
	/// </summary>
	public class GroupLayoutPool : MonoBehaviour
	{
		[SerializeField] GameObject prefab;

		/// <summary>
		/// The copies made, kept with the view as Unity keeps them with a prefab.
		/// </summary>
		[SerializeField] List<GameObject> elements = new List<GameObject>();

		void Awake()
		{
			prefab.SetActive(false);
		}

		/// <summary>
		/// The element at the index, shown if _activate; with _onlyExisting, null when the pool has
		/// not made it yet.
		/// </summary>
		public GameObject getElement(int _index, bool _activate = true, bool _onlyExisting = false)
		{
			while (elements.Count <= _index)
			{
				if (_onlyExisting) return null;
				var element = Instantiate(prefab, transform, false);
				element.name = prefab.name + elements.Count;
				elements.Add(element);
			}
			if (_activate) elements[_index].SetActive(true);
			return elements[_index];
		}

		/// <summary>
		/// Hides every element.
		/// </summary>
		public void Clear()
		{
			foreach (var element in elements) element.SetActive(false);
		}
	}
}
