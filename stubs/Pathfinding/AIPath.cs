// Stand-in for the A* Pathfinding Project's AIPath: re-searches towards target every repathRate and walks the path at speed, turning at turningSpeed.
using System.Collections.Generic;
using Pathfinding.RVO;
using UnityEngine;

namespace Pathfinding
{
	public class AIPath : MonoBehaviour
	{
		public float repathRate = 0.5f;
		public Transform target;
		public bool canSearch = true;
		public bool canMove = true;
		public float speed = 3f;
		public float turningSpeed = 5f;

		/// <summary>Once this close to its waypoint the walker heads for the next one.</summary>
		public float pickNextWaypointDist = 0.5f;

		/// <summary>How far along the path ahead of the current waypoint the walker faces.</summary>
		public float forwardLook = 1f;

		public float endReachedDistance = 0.2f;

		protected Seeker seeker;
		protected Transform tr;
		protected RVOController rvoController;
		protected Path path;
		protected int currentWaypointIndex;
		protected bool targetReached;
		protected float lastRepath = float.NegativeInfinity;

		protected virtual void Awake()
		{
			tr = transform;
			seeker = GetComponent<Seeker>();
			if (seeker == null)
				seeker = gameObject.AddComponent<Seeker>();
		}

		protected virtual void Start()
		{
			if (rvoController == null)
				rvoController = GetComponent<RVOController>();
		}

		protected virtual void FixedUpdate()
		{
			if (canSearch && Time.fixedTime - lastRepath >= repathRate)
				SearchPath();

			if (canMove)
				Move(Time.fixedDeltaTime);
		}

		public virtual void SearchPath()
		{
			lastRepath = Time.fixedTime;
			if (target == null)
				return;
			seeker.StartPath(tr.position, target.position, OnPathComplete);
		}

		public virtual void OnPathComplete(Path p)
		{
			if (p.error)
				return;

			path = p;
			currentWaypointIndex = p.vectorPath.Count > 1 ? 1 : 0;
			targetReached = false;
		}

		public virtual void OnTargetReached()
		{
		}

		protected virtual bool IsEndReached()
		{
			List<Vector3> points = path.vectorPath;
			return FlatDistance(tr.position, points[points.Count - 1]) <= endReachedDistance;
		}

		/// <summary>One step along the current path; calls OnTargetReached once when its end is reached.</summary>
		protected void Move(float deltaTime)
		{
			if (path == null || targetReached || path.vectorPath.Count == 0)
				return;

			if (IsEndReached())
			{
				targetReached = true;
				OnTargetReached();
				return;
			}

			List<Vector3> points = path.vectorPath;
			Vector3 position = tr.position;
			while (currentWaypointIndex < points.Count - 1 && FlatDistance(position, points[currentWaypointIndex]) <= pickNextWaypointDist)
				currentWaypointIndex++;

			// The step stays full-length right up to the end. AIPath slows down within
			// slowdownDistance of the path's end, which this walker lacks.
			float step = speed * deltaTime;
			if (step <= 0f)
				return;

			Vector3 direction = points[currentWaypointIndex] - position;
			direction.y = 0f;
			float distance = direction.magnitude;
			if (distance > 0.0001f)
				position += direction * (Mathf.Min(step, distance) / distance);

			if (rvoController != null && rvoController.enabled)
			{
				Vector3 push = rvoController.GetSeparation(position);
				position += Vector3.ClampMagnitude(push, step * 0.5f);
			}

			// The position is set on the transform directly. AIPath moves through an
			// RVOController, a CharacterController or a Rigidbody when the object has one.
			tr.position = position;

			Vector3 look = LookPoint() - position;
			look.y = 0f;
			if (look.sqrMagnitude > 0.000001f)
				tr.rotation = Quaternion.Slerp(tr.rotation, Quaternion.LookRotation(look), turningSpeed * deltaTime);

			if (IsEndReached())
			{
				targetReached = true;
				OnTargetReached();
			}
		}

		private Vector3 LookPoint()
		{
			List<Vector3> points = path.vectorPath;
			Vector3 point = points[currentWaypointIndex];
			float left = forwardLook - FlatDistance(tr.position, point);
			for (int i = currentWaypointIndex + 1; i < points.Count && left > 0f; i++)
			{
				float segment = FlatDistance(points[i - 1], points[i]);
				if (segment >= left)
					return Vector3.Lerp(points[i - 1], points[i], left / segment);
				point = points[i];
				left -= segment;
			}
			return point;
		}

		protected static float FlatDistance(Vector3 a, Vector3 b)
		{
			float dx = a.x - b.x;
			float dz = a.z - b.z;
			return Mathf.Sqrt(dx * dx + dz * dz);
		}
	}
}
