// Stand-in for the Unity engine: NavMeshAgent, moving its object in a straight line to its destination (no navigation mesh, paths are immediate).
using System;

namespace UnityEngine.AI
{
    /// <summary>
    /// Moves its transform in a straight line toward the destination each frame, at full speed with
    /// no acceleration, and turns it to face the move; Unity's agent instead follows a path on a
    /// navigation mesh and accelerates.
    /// </summary>
    public class NavMeshAgent : Behaviour
    {
        public float speed { get; set; } = 3.5f;
        public float stoppingDistance { get; set; } = 0f;
        public bool isStopped { get; set; }
        public bool updateRotation { get; set; } = true;

        /// <summary>Paths are computed at once, so one is never pending.</summary>
        public bool pathPending => false;
        public bool hasPath { get; private set; }
        public Vector3 velocity { get; private set; } = Vector3.zero;

        Vector3 _destination;

        public Vector3 destination
        {
            get => hasPath ? _destination : transform.position;
            set => SetDestination(value);
        }

        /// <summary>Straight-line distance to the destination; 0 with no path.</summary>
        public float remainingDistance => hasPath ? Vector3.Distance(transform.position, _destination) : 0f;

        public bool SetDestination(Vector3 target)
        {
            if (!isActiveAndEnabled)
            {
                Debug.LogError("\"SetDestination\" can only be called on an active agent that has been placed on a NavMesh.");
                return false;
            }
            _destination = target;
            hasPath = true;
            return true;
        }

        internal override void EngineFrame(float dt, float unscaledDt)
        {
            if (!enabled) return;
            velocity = Vector3.zero;
            if (!hasPath || isStopped || dt <= 0f) return;

            Transform t = transform;
            Vector3 pos = t.position;
            Vector3 toTarget = _destination - pos;
            float dist = toTarget.magnitude;
            if (dist <= stoppingDistance || dist <= 0f) return;

            float step = Math.Max(0f, speed) * dt;
            Vector3 move = step >= dist ? toTarget : toTarget * (step / dist);
            if (step >= dist) t.position = _destination; // arrive exactly, never overshoot
            else t.position = pos + move;
            velocity = move / dt;

            if (updateRotation)
            {
                Vector3 flat = new Vector3(move.x, 0f, move.z);
                if (flat.sqrMagnitude > 1e-12f)
                    t.rotation = Quaternion.LookRotation(flat);
            }
        }
    }
}
