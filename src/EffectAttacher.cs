/*
 * Keeps an effect object on a target transform each LateUpdate while follow is set. By default it
 * adds the target's yaw to the effect's starting rotation. When rotYByCamera is set, it takes its
 * yaw from the RTS camera instead. Init picks the target from an entity by attach type, using
 * either a named dummy or the entity's transform plus a local offset from its bounds, and places
 * the effect at once.
 */
using UnityEngine;

namespace TalvoVia
{
    public class EffectAttacher : MonoBehaviour
    {
        public eEffectAttach attachType;

        // 스테이지에서 어떤 Dummy에 붙일지 결정을 위해 추가
        public string attachDummyName;

        public bool rotYByCamera = false; //씬파일 해상도 바뀌면 흐트러져 별도 처리용

        public bool follow = true;

        private Transform cachedTransform;

        private Vector3 initEulerAngles;

        private Transform target;

        /// <summary>
        /// Offset in the target's local space, rotated by the target each frame. Null means the
        /// effect sits exactly on the target's position.
        /// </summary>
        private Vector3? targetAttachLocalPos;

        private void Awake()
        {
            cachedTransform = transform;

            // Rotation captured at creation, with the target's yaw added to its y angle. An effect
            // authored at 0,30,0 on a target facing 90 degrees ends at 0,120,0.
            initEulerAngles = cachedTransform.rotation.eulerAngles;
        }

        private void OnDisable()
        {
            // Clearing the target stops a re-enabled effect from following its previous target
            // until Init is called again.
            target = null;
        }

        private void LateUpdate()
        {
            if (follow)
            {
                UpdatePosition();
            }
        }

        private void UpdatePosition()
        {
            if (target != null)
            {
                //씬파일 해상도 바뀌면 흐트러져 별도 처리
                if (rotYByCamera && RtsCamera.Exists)
                {
                    // Keeps the effect's own x and z angles and sets its yaw to the camera's yaw
                    // plus 90 degrees.
                    cachedTransform.eulerAngles = new Vector3(cachedTransform.eulerAngles.x, RtsCamera.Instance.transform.eulerAngles.y + 90, cachedTransform.eulerAngles.z);
                }
                else
                    cachedTransform.rotation = Quaternion.Euler(initEulerAngles.x, initEulerAngles.y + target.rotation.eulerAngles.y, initEulerAngles.z);

                if (targetAttachLocalPos == null)
                    cachedTransform.position = target.position;
                else
                    cachedTransform.position = target.position + target.rotation * targetAttachLocalPos.Value;
            }
        }

        public void Init(Entity entity, bool follow)
        {
            // The entity's transform is the default target. Ground keeps it and sets no offset.
            target = entity ? entity.cachedTransform : null;

            this.follow = follow;

            if (entity != null && attachType != eEffectAttach.Ground)
            {
                if (attachType == eEffectAttach.Damage) //데미지dummy[FX_DAM]만들어져 있으면 자동 셋팅
                {
                    target = entity.GetDummy("FX_DAM", true);
                }
                else if (attachType == eEffectAttach.Custom) //stage에서 커스텀더미 입력
                {
                    target = entity.GetDummy(attachDummyName, true);
                }
                else if (attachType == eEffectAttach.HeadUp)
                {
                    // HeadUp sits 1.5 units above the top of the entity's bounds. With a bounds
                    // center y of 1 and extents y of 0.5, the offset is (0, 3, 0).
                    targetAttachLocalPos = new Vector3(0f, entity.bounds.center.y + entity.bounds.extents.y + 1.5f, 0f);
                }
                else if (attachType == eEffectAttach.Back)
                {
                    // Back uses the bounds' center height and moves by the z extent along local
                    // -z, which the target's rotation turns to face behind it.
                    targetAttachLocalPos = new Vector3(0f, entity.bounds.center.y, -entity.bounds.extents.z);
                }
                else if (attachType == eEffectAttach.Center)
                {
                    targetAttachLocalPos = new Vector3(0f, entity.bounds.center.y, 0f);
                }
            }

            // Places the effect immediately, so it is positioned even when follow is false and
            // LateUpdate never moves it.
            UpdatePosition();
        }

        public void Init(Transform t, bool follow)
        {
            // Uses the given transform as is, with no dummy lookup.
            target = t;

            this.follow = follow;

            UpdatePosition();
        }
    }
}
