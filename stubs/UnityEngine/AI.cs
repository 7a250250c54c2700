// Stand-in for the Unity engine: navigation. No real mesh is baked; paths are straight lines and agents
// walk straight to their destination on the terrain surface.
using System;
using System.Collections.Generic;

namespace UnityEngine.AI
{
    public class NavMeshPath
    {
        public Vector3[] corners = new Vector3[0];
    }

    public static class NavMesh
    {
        public static bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, int areaMask, NavMeshPath path)
        {
            path.corners = new[] { OnGround(sourcePosition), OnGround(targetPosition) };
            return true;
        }

        internal static Vector3 OnGround(Vector3 p)
        {
            float? h = Terrain.HeightAt(p);
            return h.HasValue ? new Vector3(p.x, h.Value, p.z) : p;
        }
    }

    public class NavMeshSurface : Behaviour
    {
        public void BuildNavMesh() { }
    }

    public class NavMeshAgent : Behaviour
    {
        static readonly List<NavMeshAgent> agents = new List<NavMeshAgent>();
        public float speed = 3.5f;
        public int avoidancePriority = 50;
        /// <summary>
        /// Unity's agent has a settable stoppingDistance that defaults to 0; here it is fixed at
        /// half a unit.
        /// </summary>
        const float StoppingDistance = 0.5f;
        Vector3 target;
        bool hasTarget;

        public Vector3 destination { get => hasTarget ? target : transform.position; set => SetDestination(value); }

        public bool SetDestination(Vector3 target)
        {
            if (!isActiveAndEnabled) return false;
            this.target = target;
            hasTarget = true;
            return true;
        }

        internal override void OnAdded() => agents.Add(this);
        internal override void OnDestroyed() => agents.Remove(this);
        internal override void OnEnabledChanged() => hasTarget = false;

        internal override void CopyFrom(Component source, Dictionary<Object, Object> map)
        {
            base.CopyFrom(source, map);
            speed = ((NavMeshAgent)source).speed;
            avoidancePriority = ((NavMeshAgent)source).avoidancePriority;
        }

        internal static void StepAll(float deltaTime)
        {
            foreach (NavMeshAgent a in agents.ToArray())
                if (a.hasTarget && a.isActiveAndEnabled) a.Walk(deltaTime);
        }

        /// <summary>
        /// Unity's agent speeds up by its acceleration and turns at its angularSpeed; this stub
        /// moves at full speed at once and snaps its facing toward the target.
        /// </summary>
        void Walk(float deltaTime)
        {
            Vector3 from = transform.position;
            Vector3 flat = new Vector3(target.x - from.x, 0f, target.z - from.z);
            // within its stopping distance the agent has arrived: it neither moves nor turns
            if (flat.magnitude < StoppingDistance) { hasTarget = false; return; }
            float step = speed * deltaTime;
            Vector3 next;
            if (flat.magnitude <= step) { next = new Vector3(target.x, from.y, target.z); hasTarget = false; }
            else next = from + flat.normalized * step;
            if (flat.sqrMagnitude > 1e-6f) transform.rotation = Quaternion.LookRotation(flat);
            transform.position = NavMesh.OnGround(next);
        }
    }
}
