/*
 * Screen-space UI widgets that track a world Transform, kept in a static pool (list) shared by all
 * widget types. Show first reuses a widget already bound to the target, then an inactive one of
 * the same type, and otherwise creates one asynchronously through UIManager. Init binds the
 * target, applies the shared scale and activates the widget. Each LateUpdate projects the target,
 * raised by a height found from entity bounds, through the RTS camera into UI camera space.
 * UpdateScale shrinks every pooled widget as the camera moves farther away.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using DG.Tweening;

namespace TalvoVia
{
    public class UITargetFollow : UI 
    {
        public Transform cachedTransform { get; private set; }
        protected Transform mFollowTarget;
        protected float mFollowPosY = 0;

        public static List<UITargetFollow> list = new List<UITargetFollow>();

        static float followUIScale = 1f;

        #region static
        public static void Show<T>(Transform followTarget, params object[] parms) where T : UITargetFollow
        {
            if (!RtsCamera.Exists)
                return;

            System.Type type = typeof(T);
            UITargetFollow uiFollow = null;
            // UIBattleInfoHUD skips the lookup by target, so it only reuses an inactive instance
            // or creates a new one.
            if (type == typeof(UIBattleInfoHUD))
            {
            }
            else
            {
                uiFollow = list.Find(ui => ui.mFollowTarget != null && ui.mFollowTarget == followTarget && ui.GetType() == type);
            }

            if (uiFollow == null)
                uiFollow = list.Find(ui => !ui.gameObject.activeSelf && ui.GetType() == type);

            if (uiFollow == null)
            {
                // Show returns before the widget exists, and the widget is added to list only
                // inside this callback.
                Singleton<UIManager>.Instance.CreateAsync("ui/prefab", typeof(T).Name, (UI newUI, object[] p) =>
                {
                    uiFollow = newUI as UITargetFollow;
                    uiFollow.Init(followTarget, p);
                    list.Add(uiFollow);
                }, parms);
            }
            else
            {
                uiFollow.Init(followTarget, parms);
            }
        }

        public static T Get<T>(Transform followTarget) where T : UITargetFollow
        {
            UITargetFollow temp = list.Find(
            (UITargetFollow l) => { return (l is T) && l.mFollowTarget == followTarget; });
            if (temp != null) return temp as T;
            return null;
        }

        public static void Hide<T>(Transform followTarget) where T : UITargetFollow
        {
            UITargetFollow ui = list.Find(f => f.mFollowTarget == followTarget && f.GetType() == typeof(T));
            if (ui)
                ui.Hide();
        }

        public static void Release(Transform followTarget)
        {
            // The target is cleared before hiding, so the widget no longer matches this target in
            // Show, Get or Hide and can be reused for any target of its type.
            list.FindAll(f => f.mFollowTarget == followTarget).ForEach(f =>
                {
                    f.mFollowTarget = null;
                    f.Hide();
                });
        }

        public static void ReleaseAll()
        {
            for (int i = 0; i < list.Count; i++)
            {
                // Every widget is destroyed through UIManager before the pool is emptied.
                Singleton<UIManager>.Instance.Destroy(list[i]);
            }
            list.Clear();
        }

        public static void HideAll()
        {
            for (int i = 0; i < list.Count; i++)
            {
                // Subclasses can override CheckHide to stay visible through HideAll.
                if(list[i].CheckHide())
                    list[i].Hide();
            }
        }

        public static void UpdateScale()
        {
            // A distance of 30 or less gives 1, a distance of 50 gives 1 - 0.2 = 0.8, and a
            // distance of 90 or more clamps to 0.4.
            float scale = Mathf.Max(0.4f, 1 + Mathf.Min(0f, (30f - RtsCamera.Instance.Distance) * 0.01f));
            // Widgets are rescaled only when the value changes. Active widgets tween over 0.3 s,
            // while inactive ones are set at once so they appear at the right size.
            if(followUIScale != scale)
            {
                followUIScale = scale;
                foreach (UITargetFollow follow in list)
                {
                    if (follow.gameObject.activeSelf)
                        follow.cachedTransform.DOScale(scale, 0.3f);
                    else
                        follow.cachedTransform.localScale = new Vector3(scale, scale, 1);
                }
            }
        }

        #endregion
        static Action<UITargetFollow> bhm;

        protected virtual void Awake()
        {
            cachedTransform = transform;
        }

        protected virtual void Init(Transform followTarget, params object[] parms)
        {
            mFollowTarget = followTarget;
            cachedTransform.localScale = new Vector3(followUIScale, followUIScale, 1);

            // This stops coroutines left from a previous target, such as the height lookup or
            // depth updates, when a pooled widget is reused.
            StopAllCoroutines();
            Show();
        }

        protected virtual bool CheckHide()
        {
            return true;
        }

        public virtual void Show()
        {
            gameObject.SetActive(true);
        }


        public virtual void Hide()
        {
            gameObject.SetActive(false);
        }

        public void SetFollowPosY(Entity entity)
        {
            // The offset is reset so the widget sits at the target's origin until its bounds are
            // known.
            mFollowPosY = 0;
            SetPosition();
            
            if(entity != null)
                StartCoroutine( _SetFollowPosition(entity));
        }

        IEnumerator _SetFollowPosition(Entity entity)
        {
            while (entity.goEntity == null)
            {
                yield return Const.WAIT_FOR_END_OF_FRAME;
            }

            // The loop waits until the bounds differ from a default Bounds value.
            while (entity.bounds == new Bounds())
            {
                yield return Const.WAIT_FOR_END_OF_FRAME;
            }

            Bounds bounds = entity.bounds;
            // The widget is placed 0.2 above the top of the bounds. For example, a center.y of 1
            // and a size.y of 2 give 0.2 + 1 + 1 = 2.2 added to the target's y.
            mFollowPosY = 0.2f + bounds.center.y + bounds.size.y * 0.5f;
        }
        #region virtual

        protected virtual void LateUpdate()
        {
            SetPosition();
        }
        #endregion

        public void SetPosition()
        {
            if (mFollowTarget)
            {
                Vector3 followTargetPos = mFollowTarget.position;
                followTargetPos = new Vector3(followTargetPos.x, followTargetPos.y + mFollowPosY, followTargetPos.z);
                if (RtsCamera.Exists)
                {
                    // The world point goes to screen space through the game camera, then into UI
                    // camera world space. z is zeroed here and in localPosition so the widget
                    // stays on the UI plane.
                    Vector3 tmp = Singleton<UIManager>.Instance.cachedCamera.ScreenToWorldPoint(RtsCamera.Instance.cachedCamera.WorldToScreenPoint(followTargetPos));
                    tmp.z = 0;
                    cachedTransform.position = tmp;
                    cachedTransform.localPosition = new Vector3(cachedTransform.localPosition.x, cachedTransform.localPosition.y);
                }
            }
        }

        protected IEnumerator UpdateDepth(Entity entity)
        {
            UIPanel panel = GetComponent<UIPanel>();
            if(panel)
            {
                while (entity != null)
                {
                    // Farther entities get a more negative depth, so they draw under nearer ones.
                    // The depth is refreshed every half second while the entity is non-null.
                    panel.depth = -Mathf.RoundToInt(Vector3.Distance(entity.cachedTransform.localPosition, RtsCamera.Instance.cachedCameraTransform.localPosition));
                    yield return new WaitForSeconds(0.5f);
                }
            }
        }
    }
}
