/*
 * Drives an ArcReactor_Arc on the same object so it strings from an owner hero through each added
 * target. Init resets the list with the owner first, and AddTarget appends a target and turns the
 * arc on. ArrangeShapeTransform rebuilds the arc's shape points from that list. Update drops dead
 * targets and rebuilds when the count no longer matches.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TalvoVia
{
  [RequireComponent(typeof(ArcReactor_Arc))]
  public class ChainEffectAttacher : MonoBehaviour
  {
    protected List<Entity> targets = new List<Entity>();

    protected ArcReactor_Arc arc;

    protected Hero owner;

    protected Transform startDummy;

    protected void OnDisable()
    {
      targets.Clear();
    }

    protected void Awake()
    {
      arc = GetComponent<ArcReactor_Arc>();
    }

    public void Init(Hero owner, Transform startDummy)
    {
      if (arc)
      {
        SetArcActive(false);

        this.owner = owner;

        this.startDummy = startDummy;

        targets.Clear();

        targets.Add(owner);
      }
    }

    public void AddTarget(Entity target)
    {
      if (arc)
      {
        SetArcActive(true);

        targets.Add(target);

        ArrangeShapeTransform();
      }
    }

    protected void SetArcActive(bool active)
    {
      if (arc)
        arc.enabled = active;
    }

    protected void ArrangeShapeTransform()
    {
      arc.shapeTransforms = new Transform[targets.Count];

      if (targets.Count > 0)
      {
        // The owner's point is the given start dummy. Other points use each entity's FX_DAM dummy
        // and fall back to its transform.
        if (targets[0] == owner)
        {
          arc.shapeTransforms[0] = startDummy;
        }

        for (int i = 0; i < arc.shapeTransforms.Length; i++)
        {
          if (arc.shapeTransforms[i] == null)
            arc.shapeTransforms[i] = targets[i].GetDummy("FX_DAM", true);
          if (arc.shapeTransforms[i] == null)
            arc.shapeTransforms[i] = targets[i].cachedTransform;
        }
      }

      // An arc needs at least two points, so with only the owner left, or none, the whole object
      // is deactivated.
      if (arc.shapeTransforms.Length < 2)
      {
        gameObject.SetActive(false);
      }
    }

    protected void Update()
    {
      // Removing a dead target changes the count and triggers the rebuild below. If the owner
      // itself is removed, the new first entry is treated as an ordinary target.
      targets.RemoveAll(t => t.isDead);

      if (arc != null && arc.enabled && arc.shapeTransforms.Length != targets.Count)
      {
        ArrangeShapeTransform();
      }
    }
  }
}
