using UnityEngine;

/// <summary>
/// Flies an object as a particle: it moves at Speed under Gravity, turns at AngleSpeed, bounces
/// off the height it started at when UseBounce, and is destroyed after Life seconds.
/// </summary>
public class ObjectParticle : MonoBehaviour
{
    public bool UseBounce;
    public float Life = 1f;
    public Vector3 Speed;
    public Vector3 AngleSpeed;
    public Vector3 Gravity;

    private float ground;

    private void Start()
    {
        ground = transform.position.y;
    }

    private void Update()
    {
        float delta = Time.deltaTime;
        Speed += Gravity * delta;
        Vector3 position = transform.position + Speed * delta;
        if (UseBounce && position.y < ground && Speed.y < 0)
        {
            position.y = ground;
            // Half the speed is kept at each bounce.
            Speed = new Vector3(Speed.x, -Speed.y, Speed.z) * 0.5f;
        }
        transform.position = position;
        transform.Rotate(AngleSpeed * delta);
        Life -= delta;
        if (Life <= 0)
        {
            Destroy(gameObject);
        }
    }
}
