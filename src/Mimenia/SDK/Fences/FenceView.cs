/*
 * A fence segment placed on the map that swaps its child sprite between door and fence art and
 * passes taps on to HouseFenceBuilder. Set registers it on MapSimple at its tile's node position,
 * and OnDestroy unregisters it. It reports a fixed half-unit footprint and is always clickable and
 * static.
 */
using Mimenia.SDK;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Mimenia.SDK.Fences
{
    public class FenceView : MonoBehaviour, IClickable
    {
        [SerializeField] private Sprite Door;
        [SerializeField] private Sprite Fence;
        public FenceTile Tile;

        void OnTap()
        {
            HouseFenceBuilder.Instance.OnClick(this);
        }

        /// <summary>
        /// When no door sprite is assigned, it returns false and leaves the current sprite
        /// unchanged, so callers can tell whether the door was applied.
        /// </summary>
        public bool SetDoor()
        {
            if (Door)
            {
                GetComponentInChildren<SpriteRenderer>().sprite = Door;

                return true;
            }

            return false;
        }

        public void SetFence()
        {
            if (Fence)
            {
                GetComponentInChildren<SpriteRenderer>().sprite = Fence;
            }
        }

        public void Set()
        {
            MapSimple.Instance.ObjectPut(this, Tile.Node.position, Facing.NONE);
        }

        void OnDestroy()
        {
            MapSimple.Instance.ObjectRemove(this);
        }

        static Vector3 size = new Vector3(0.5f, 0, 0.5f);
        public Vector3 Size { get { return size; } }
        
        public bool IsClickable { get { return true; } }
        public bool IsDynamic { get { return false; } }
        void IClickable.OnTap()
        {
            OnTap();
        }
        
        GameObject IMapObject.gameObject { get { return gameObject; } }
        Transform IMapObject.transform
        {
            get { return transform; }
        }
    }
}
