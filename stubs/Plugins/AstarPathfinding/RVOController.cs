// Stands in for the A* Pathfinding Project's RVOController: plain local movement with no crowd avoidance; each frame it moves its object by the velocity last asked for, capped at maxSpeed, unless locked.
using UnityEngine;

namespace Pathfinding.RVO
{
    public class RVOController : MonoBehaviour
    {
        public Vector3 center;
        public float height = 1f;
        public float radius = 0.5f;
        public float maxSpeed = 2f;
        public float agentTimeHorizon = 2f;
        public bool enableRotation = true;
        public bool lockWhenNotMoving = true;
        public bool locked;
        public LayerMask mask;

        /// <summary>The velocity asked for by the last Move.</summary>
        public Vector3 DesiredVelocity { get; private set; }

        /// <summary>The velocity the object moved at in the last frame.</summary>
        public Vector3 velocity { get; private set; }

        public void Move(Vector3 _velocity)
        {
            DesiredVelocity = _velocity;
        }

        /// <summary>Puts the object at _position at once, at rest.</summary>
        public void Teleport(Vector3 _position)
        {
            transform.position = _position;
            DesiredVelocity = velocity = Vector3.zero;
        }

        void Update()
        {
            velocity = locked ? Vector3.zero : DesiredVelocity.magnitude > maxSpeed ? DesiredVelocity.normalized * maxSpeed : DesiredVelocity;
            transform.position += velocity * Time.deltaTime;
        }
    }
}
