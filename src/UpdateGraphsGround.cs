/*
 * Re-applies building tags to the A* graphs through Ground, on Start and after each scan, as each
 * flag allows.
 */
using Pathfinding;
using UnityEngine;

namespace TalvoVia
{
    public class UpdateGraphsGround : GraphModifier
    {
        //Apply updates on start or on scan
        public bool applyOnStart = true;
        public bool applyOnScan = true;

        /// <summary>
        /// Set only when Ground existed, so Start skips its apply if a scan has already applied.
        /// </summary>
        bool firstApplied;

        public void Start()
        {
            if (!firstApplied && applyOnStart)
            {
                Apply();
            }
        }

        public override void OnPostScan()
        {
            if (applyOnScan)
            {
                Apply();
            }
        }

        /// <summary>
        /// Ignores its argument and applies only when applyOnScan is set.
        /// </summary>
        public void Apply(AstarPath active)
        {
            if (applyOnScan)
            {
                Apply();
            }
        }

        public void Apply()
        {
            if (AstarPath.active == null)
            {
                Debug.LogError("There is no AstarPath object in the scene");
                return;
            }

            if (Ground.Instance != null)
            {
                Ground.Instance.UpdateBuildingAstarTagAll();
                firstApplied = true;
            }
        }
    }
}
