using System.Collections.Generic;
using System.Linq;
using Pathfinding;
using Pathfinding.RVO;
using UnityEngine;

namespace TalvoVia
{
	/// <summary>
	/// Path following of a character: chooses the destination of each request type, walks the owner there, and
	/// drives its Move and Idle states.
	/// </summary>
	[ScriptExecutionOrder(eScriptExecutionOrder.CharacterAIPath)]
	public class CharacterAIPath : AIPath
	{
		public AlternativePathExt alternativePathExt;
		public eWallCheckMethod wallCheckMethod = eWallCheckMethod.Pass;

		/// <summary>
		/// An enemy wall standing on the last path before its target was in reach; the path was cut in front of it.
		/// </summary>
		public Wall lastPathWall { get; set; }

		/// <summary>
		/// The entity the last request leads to (the one chosen among several candidates).
		/// </summary>
		public Entity lastPathTarget { get; protected set; }

		public ePathRequestType pathRequestType { get; protected set; }

		public RVOController rvo
		{
			get
			{
				if (rvoController == null)
				{
					rvoController = GetComponent<RVOController>();
				}
				return rvoController;
			}
			set { rvoController = value; }
		}

		protected Character mOwner;
		protected Vector3 mDestination;
		protected bool mHasDestination;
		protected float mDistance;
		protected bool mFollowTarget;
		protected Entity[] mCandidates;

		public Character owner
		{
			get
			{
				if (mOwner == null)
				{
					mOwner = GetComponent<Character>();
				}
				return mOwner;
			}
		}

		protected override void Awake()
		{
			base.Awake();
			mOwner = GetComponent<Character>();
		}

		protected override void FixedUpdate()
		{
			if (owner == null || owner.state == eEntityState.Die)
			{
				return;
			}

			if (canSearch && Time.fixedTime - lastRepath >= repathRate)
			{
				SearchPath();
			}

			// The character only walks in the Move state, or while that state is about to start.
			if (canMove && (owner.state == eEntityState.Move || owner.nextState == eEntityState.Move))
			{
				Move(Time.fixedDeltaTime);
			}
		}

		/// <summary>
		/// Goes to the target as the request type says, until within distance of it. With follow, re-searches
		/// head for where the target is now instead of where it was at the request.
		/// </summary>
		public void Request(ePathRequestType type, Entity target, float distance = 0.1f, bool follow = false)
		{
			Request(type, target != null ? new Entity[] { target } : new Entity[0], distance, follow);
		}

		/// <summary>
		/// Several candidates: one already within distance is taken at once, otherwise the path leads to the
		/// candidate that is cheapest to reach.
		/// </summary>
		public void Request(ePathRequestType type, Entity[] targets, float distance, bool follow)
		{
			pathRequestType = type;
			mDistance = distance;
			mFollowTarget = follow;
			mHasDestination = false;
			lastRepath = Time.fixedTime;

			if (type == ePathRequestType.EmptyGround)
			{
				lastPathTarget = null;
				target = null;

				Vector3 destination;
				if (GetEmptyGroundPosition(out destination))
				{
					SetDestination(destination);
				}
				return;
			}

			mCandidates = (targets ?? new Entity[0]).Where(t => t != null && !(type == ePathRequestType.BattleTarget && t.isDead)).ToArray();
			if (mCandidates.Length == 0)
			{
				return;
			}

			if (type == ePathRequestType.BattleTarget)
			{
				Entity inReach = mCandidates.FirstOrDefault(t => IsValidDistance(t, distance));
				if (inReach != null)
				{
					SetPathTarget(inReach);
					mDestination = GetDestination(inReach);
					mHasDestination = true;
					path = null;
					lastPathWall = null;
					targetReached = true;
					OnTargetReached();
					return;
				}

				if (mCandidates.Length > 1)
				{
					Vector3[] points = mCandidates.Select(t => GetDestination(t)).ToArray();
					PrepareSearch();
					seeker.StartPath(MultiTargetPath.Construct(tr.position, points), OnPathComplete);
					return;
				}
			}

			SetPathTarget(mCandidates[0]);
			SetDestination(GetDestination(mCandidates[0]));
		}

		/// <summary>
		/// Every node reachable from start within maxGScore (1000 per world unit), nearest first.
		/// </summary>
		public void RequestRangeNodes(Vector3 start, int maxGScore, OnPathDelegate callback)
		{
			seeker.traversableTags = GetTraversableTags(ePathRequestType.None);
			seeker.StartPath(ConstantPath.Construct(start, maxGScore, callback));
		}

		/// <summary>
		/// Buildings are measured to their footprint, other entities to their position, seen from above.
		/// </summary>
		public bool IsValidDistance(Entity target, float distance)
		{
			return target != null && GetDistance(target, tr.position) <= distance;
		}

		public void StopSearch()
		{
			canSearch = false;
			mHasDestination = false;
		}

		public void Reset()
		{
			path = null;
			targetReached = false;
			target = null;
			lastPathTarget = null;
			lastPathWall = null;
			mCandidates = null;
			mHasDestination = false;
			pathRequestType = ePathRequestType.None;
		}

		public override void SearchPath()
		{
			lastRepath = Time.fixedTime;
			if (!mHasDestination)
			{
				return;
			}

			if (pathRequestType == ePathRequestType.BattleTarget)
			{
				if (lastPathTarget == null || lastPathTarget.isDead)
				{
					return;
				}

				if (mFollowTarget && target != null)
				{
					mDestination = GetDestination(lastPathTarget);
				}
			}

			PrepareSearch();
			seeker.StartPath(tr.position, mDestination, OnPathComplete);
		}

		public override void OnPathComplete(Path p)
		{
			if (owner == null || owner.state == eEntityState.Die || p.error)
			{
				return;
			}

			var multiTargetPath = p as MultiTargetPath;
			if (multiTargetPath != null)
			{
				if (mCandidates == null || multiTargetPath.chosenTarget < 0 || multiTargetPath.chosenTarget >= mCandidates.Length)
				{
					return;
				}

				SetPathTarget(mCandidates[multiTargetPath.chosenTarget]);
				mDestination = multiTargetPath.endPoint;
				mHasDestination = true;
			}

			base.OnPathComplete(p);
			CheckWall(p);

			// The last node may lie beside the target: the walk goes on to the target itself.
			if (pathRequestType == ePathRequestType.BattleTarget && lastPathWall == null)
			{
				p.vectorPath.Add(mDestination);
			}

			if (IsEndReached())
			{
				targetReached = true;
				OnTargetReached();
			}
			else if (owner.state != eEntityState.Skill && owner.state != eEntityState.Die && owner.state != eEntityState.Rebirth && owner.state != eEntityState.Spawn)
			{
				// An attack is left too when the new path leads somewhere else (a re-target, or a way past a
				// broken wall).
				owner.SetState(eEntityState.Move);
			}
		}

		public override void OnTargetReached()
		{
			if (owner != null && (owner.state == eEntityState.Move || owner.nextState == eEntityState.Move))
			{
				owner.SetState(eEntityState.Idle);
			}
		}

		protected override bool IsEndReached()
		{
			if (pathRequestType == ePathRequestType.BattleTarget && IsValidDistance(lastPathWall ?? lastPathTarget, mDistance))
			{
				return true;
			}

			// A battle path ends within reach of its target itself, not at a node beside it.
			if (pathRequestType == ePathRequestType.BattleTarget && lastPathWall == null)
			{
				return false;
			}

			if (path == null || path.vectorPath.Count == 0)
			{
				return false;
			}

			// A path cut before a wall ends at its last point, from where the wall is in reach.
			List<Vector3> points = path.vectorPath;
			return FlatDistance(tr.position, points[points.Count - 1]) <= (lastPathWall != null ? endReachedDistance : Mathf.Max(mDistance, endReachedDistance));
		}

		protected void SetPathTarget(Entity entity)
		{
			lastPathTarget = entity;
			target = entity.cachedTransform;

			if (pathRequestType == ePathRequestType.BattleTarget && owner != null)
			{
				owner.targetEntity = entity;
			}
		}

		protected void SetDestination(Vector3 destination)
		{
			mDestination = destination;
			mHasDestination = true;
			PrepareSearch();
			seeker.StartPath(tr.position, destination, OnPathComplete);
		}

		/// <summary>
		/// The character's own spreading penalty is taken back first, so that only others' paths steer it.
		/// </summary>
		protected void PrepareSearch()
		{
			seeker.traversableTags = GetTraversableTags(pathRequestType);
			if (alternativePathExt)
			{
				alternativePathExt.Reset();
			}
		}

		/// <summary>
		/// Building centres are closed except to the requests that go into a building.
		/// </summary>
		protected int GetTraversableTags(ePathRequestType type)
		{
			switch (type)
			{
				case ePathRequestType.BuildingCenter:
				case ePathRequestType.BuildingCenter2:
				case ePathRequestType.EscapeToMainHall:
					return -1;
				default:
					return ~(1 << Const.ASTAR_TAG_BUILDING_CENTER);
			}
		}

		protected Vector3 GetDestination(Entity entity)
		{
			Building building = entity as Building;
			if (AstarPath.active == null || AstarPath.active.astarData.gridGraph == null)
			{
				return entity.cachedTransform.position;
			}

			switch (pathRequestType)
			{
				case ePathRequestType.BuildingCenter:
					return GetTaggedNodePosition(entity, entity.GetBounds(), Const.ASTAR_TAG_BUILDING_CENTER, entity.cachedTransform.position);

				case ePathRequestType.BuildingCenter2:
					return GetTaggedNodePosition(entity, entity.GetBounds(), Const.ASTAR_TAG_BUILDING_CENTER2, entity.cachedTransform.position);

				case ePathRequestType.BuildingYard:
				case ePathRequestType.BuildingYard2:
					return building != null ? building.GetYardPosition() : entity.cachedTransform.position;

				case ePathRequestType.BuildingForward:
					return entity.GetGroundPosNext(false, 1);

				case ePathRequestType.EscapeToMainHall:
					return GetTaggedNodePosition(entity, entity.GetBounds(1f), Const.ASTAR_TAG_MAINHALL_ENTERANCE, entity.cachedTransform.position);

				default:
					if (building != null)
					{
						// The side of the footprint facing this character.
						Vector3 point = building.GetBounds().ClosestPoint(tr.position);
						point.y = building.cachedTransform.position.y;
						return point;
					}
					return entity.cachedTransform.position;
			}
		}

		/// <summary>
		/// The node with the tag inside the bounds that is closest to this character, else the fallback.
		/// </summary>
		protected Vector3 GetTaggedNodePosition(Entity entity, Bounds bounds, int tag, Vector3 fallback)
		{
			GraphNode node = AstarPath.active.astarData.gridGraph.GetNodesInArea(bounds)
				.Where(n => n.Tag == tag)
				.OrderBy(n => FlatDistance((Vector3)n.position, tr.position))
				.FirstOrDefault();

			return node != null ? (Vector3)node.position : fallback;
		}

		/// <summary>
		/// A random free ground node at a distance between ASTAR_RANGE_EMPTY_GROUND_MIN and MAX (in thousandths).
		/// </summary>
		protected bool GetEmptyGroundPosition(out Vector3 position)
		{
			position = tr.position;
			if (AstarPath.active == null || AstarPath.active.astarData.gridGraph == null)
			{
				return false;
			}

			float min = Const.ASTAR_RANGE_EMPTY_GROUND_MIN * 0.001f;
			float max = Const.ASTAR_RANGE_EMPTY_GROUND_MAX * 0.001f;
			List<GridNode> free = AstarPath.active.astarData.gridGraph.nodes.Where(n => n.Walkable && n.Tag == Const.ASTAR_TAG_BASIC_GROUND).ToList();
			List<GridNode> ring = free.Where(n =>
			{
				float d = FlatDistance((Vector3)n.position, tr.position);
				return d >= min && d <= max;
			}).ToList();

			if (ring.Count > 0)
			{
				free = ring;
			}

			if (free.Count == 0)
			{
				return false;
			}

			position = (Vector3)free[Util.Random.Next(0, free.Count)].position;
			return true;
		}

		/// <summary>
		/// Offense ground units do not walk through enemy walls: the path is cut where the first wall node is
		/// first in reach, and that wall is kept in lastPathWall for the idle loop to attack.
		/// </summary>
		protected void CheckWall(Path p)
		{
			lastPathWall = null;

			Unit unit = owner as Unit;
			if (wallCheckMethod == eWallCheckMethod.Pass || unit == null || pathRequestType != ePathRequestType.BattleTarget || Ground.Instance == null)
			{
				return;
			}

			for (int i = 0; i < p.path.Count; i++)
			{
				GraphNode node = p.path[i];
				if (lastPathTarget != null && GetDistance(lastPathTarget, (Vector3)node.position) <= mDistance)
				{
					return;
				}

				if (node.Tag != Const.ASTAR_TAG_BUILDING_WALL || node.Penalty == 0)
				{
					continue;
				}

				Wall wall = Ground.Instance.Buildings.OfType<Wall>().FirstOrDefault(w => !w.isDead && w.zoneIndex == unit.enemyZoneIndex && w.penaltyNodes != null && w.penaltyNodes.Contains(node));
				if (wall == null)
				{
					continue;
				}

				lastPathWall = wall;

				// Stop at the first node from which the wall can be hit, else just before the wall.
				// vectorPath holds the start point and then the nodes after the first one, so node j is point j.
				int keep = i;
				for (int j = 0; j < i; j++)
				{
					if (GetDistance(wall, (Vector3)p.path[j].position) <= mDistance)
					{
						keep = j + 1;
						break;
					}
				}

				keep = Mathf.Clamp(keep, 1, p.vectorPath.Count);
				p.vectorPath.RemoveRange(keep, p.vectorPath.Count - keep);
				currentWaypointIndex = Mathf.Min(currentWaypointIndex, p.vectorPath.Count - 1);
				return;
			}
		}

		protected float GetDistance(Entity entity, Vector3 from)
		{
			Vector3 point = entity.cachedTransform.position;
			if (entity is Building)
			{
				point = entity.GetBounds().ClosestPoint(new Vector3(from.x, entity.GetBounds().center.y, from.z));
			}
			return FlatDistance(point, from);
		}
	}
}
