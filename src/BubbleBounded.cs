/*
 * Keeps a bubble pointing at its anchor even when that anchor is off screen. When the anchor
 * projects inside a padded screen rectangle, the bubble sits on it with its resting rotation and
 * scale. Otherwise it is pinned to the nearest padded edge, turned toward its owner, and blended
 * toward OffscreenSize. Awake and SetRotation record the resting local position, rotation and
 * scale, and LateUpdate eases back to those values every frame.
 */
using UnityEngine;
using UnityEngine.UI;

public class BubbleBounded : IconBubble {
    
    public float Padding = 32;
    public float OffscreenSize = 1;
    public Transform RotationTarget;
    public float AngleOffset;
    Transform trans;
    Vector3 basePosition;
    Quaternion baseRotation;
    Vector3 baseScale;
    MapObject owner;
    Vector3 ownerOffset;
    CanvasScaler scl;


    protected void Awake()
    {
        trans = transform;
        basePosition = trans.localPosition;
        // RotationTarget must be assigned before Awake, because its local rotation is read here
        // directly.
        baseRotation = RotationTarget.localRotation;
        baseScale = trans.localScale;
        scl = Mimenia.SDK.GUI.GUIManager.Canvas.GetComponent<CanvasScaler>();
    }

    public override void SetRotation(float _angleDegrees)
    {
        base.SetRotation(_angleDegrees);
        // SetRotation records the resting pose again, so call it after the bubble has been placed.
        // It also finds the MapObject parent, whose vertical middle (half its MapSize.y above its
        // position) becomes the point the edge arrow aims at.
        basePosition = trans.localPosition;
        baseRotation = RotationTarget.localRotation;
        baseScale = trans.localScale;
        owner = GetComponentInParent<MapObject>();
        if (owner != null)
        {
            ownerOffset = Vector3.up * owner.MapSize.y * 0.5f;
        }
    }

    void LateUpdate () {
        // Padding is in canvas units. Multiplying by the canvas scale factor converts it to
        // pixels, so 32 at scale 2 gives a 64-pixel margin on every side.
        float padding = Padding * Mimenia.SDK.GUI.GUIManager.Canvas.scaleFactor;
        Transform parentTransform = trans.parent;
        Vector3 targetPosition = parentTransform != null ?
            parentTransform.localToWorldMatrix.MultiplyPoint(basePosition) : basePosition;
        Vector2 screenPoint = GameCamera.instance.camera.WorldToScreenPoint(targetPosition);

        // Ten times delta time is the blend factor for Slerp and Lerp. At 60 fps that closes about
        // a sixth of the remaining gap each frame.
        float dt = Time.deltaTime * 10;
        float sizeX = Screen.width - padding * 2;
        float sizeY = Screen.height - padding * 2;
        Rect screenBounds = new Rect(padding, padding, sizeX, sizeY);
  
        if (screenBounds.Contains(screenPoint))
        {
          
            trans.position = targetPosition;
            RotationTarget.localRotation = Quaternion.Slerp(RotationTarget.localRotation, baseRotation, dt);
            trans.localScale = Vector3.Lerp(trans.localScale, baseScale, dt);
        }
        else
        {
            // Each axis gives the distance from the screen centre as a fraction of the screen
            // size. mix stays 0 until the two fractions sum past 1: a point 0.7 of the width and
            // 0.5 of the height from centre gives mix 0.2.
            Vector2 percentage = new Vector2(Mathf.Abs(screenPoint.x - (Screen.width*0.5f)) / Screen.width, Mathf.Abs(screenPoint.y - (Screen.height*0.5f)) / Screen.height);
            float mix = Mathf.Clamp01(Vector2.Dot(percentage, Vector2.one) - 1);
            Vector3 trgDir = targetPosition - GameCamera.Transform.position;
            // camTheta is the target's depth along the camera's forward axis. It is the ray
            // distance used when mix is 0, and Lerp moves that distance toward 100 as mix grows.
            float camTheta = Vector3.Dot(GameCamera.Transform.forward, trgDir);
            screenPoint = new Vector3(Mathf.Clamp(screenPoint.x, screenBounds.xMin, screenBounds.xMax),
                                       Mathf.Clamp(screenPoint.y, screenBounds.yMin, screenBounds.yMax));

            var ray = GameCamera.instance.camera.ScreenPointToRay((Vector3)screenPoint);
            Vector3 resPos = ray.GetPoint(Mathf.Lerp(camTheta, 100, mix));
            trans.position = resPos;
            // The vector from the bubble to the owner's middle (or to the target when there is no
            // owner), flattened onto the camera plane, gives the arrow angle through Atan2 plus
            // AngleOffset.
            Vector3 normal = Vector3.ProjectOnPlane((owner != null ? owner.transform.position + ownerOffset : targetPosition) - resPos, -GameCamera.Transform.forward);
            float angle = Mathf.Atan2(-normal.y, -normal.x) * Mathf.Rad2Deg + AngleOffset;
            RotationTarget.localRotation = Quaternion.Slerp(RotationTarget.localRotation, Quaternion.Euler(0, 0, angle), dt);
            try
            {
                Vector3 parentScale = parentTransform != null ? parentTransform.lossyScale : Vector3.one;
                // Dividing by the parent's lossy scale makes the bubble's world size approach
                // OffscreenSize whatever the parent's scale. At mix 0 the bubble keeps its resting
                // scale.
                trans.localScale = Vector3.Lerp(baseScale, new Vector3(OffscreenSize / parentScale.x, OffscreenSize / parentScale.y, OffscreenSize / parentScale.z), mix);
            }
            catch
            {
            }
        }
    }
}
