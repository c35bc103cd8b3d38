/*
 * Options popup with tabbed pages and three toggles for music, sound effects and camera rotation.
 * Awake wires each tab toggle to show or hide its page and loads the toggles from GameSetting,
 * then hooks up their change handlers. Each handler writes GameSetting, saves it and applies the
 * change to the running game. Block freezes tab switching and closing until it is released.
 */
using System;
using UnityEngine;

namespace TalvoVia
{
    public class PopupOption : PopupUI
    {
        [Serializable]
        public class Tab
        {
            public UIToggle toggle;
            public GameObject contents;
        }

        public PopupOption.Tab[] tabs;
        public UIToggle soundToggle;
        public UIToggle effectToggle;
        public UIToggle cameraRotationToggle;

        protected bool isBlocked = false;

        public GameObject m_TestOptionButtonObj;

        protected override void Awake()
        {
            base.Awake();

            for (int i = 0; i < tabs.Length; i++)
            {
                // Copies the index on each pass, because a lambda capturing i would see its final
                // value, tabs.Length.
                int tabIndex = i;
                EventDelegate.Set(tabs[i].toggle.onChange, () =>
                {
                    this.OnChangeTab(tabIndex);
                });
            }

            // A sound toggle is on only at exactly 100 volume. The camera toggle is inverted: on
            // means rotation is disabled.
            soundToggle.value = GameSetting.Instance.musicVolume == 100;
            effectToggle.value = GameSetting.Instance.soundVolume == 100;
            cameraRotationToggle.value = !GameSetting.Instance.enableCameraRotation;

            // The handlers are attached after the stored values are applied, so applying those
            // values cannot reach them.
            EventDelegate.Set(soundToggle.onChange, this.OnChangeMusicToggle);
            EventDelegate.Set(effectToggle.onChange, this.OnChangeEffectToggle);
            EventDelegate.Set(cameraRotationToggle.onChange, this.OnChangeCameraRotationToggle);

            m_TestOptionButtonObj.SetActive(false);
        }

        /// <summary>
        /// While blocked, tab toggles are disabled, OnChangeTab ignores changes and Close does
        /// nothing.
        /// </summary>
        public void Block(bool block)
        {
            for (int i = 0; i < tabs.Length; ++i)
            {
                tabs[i].toggle.enabled = !block;
            }

            isBlocked = block;
        }

        public override void Close(bool destroy = true)
        {
            if (isBlocked) return;

            base.Close(destroy);
        }

        public void OnChangeTab(int index)
        {
            if (isBlocked) return;

            // Shows the page when its toggle is on and hides it when off, so switching tabs hides
            // the old page through its own toggle change.
            tabs[index].contents.SetActive(tabs[index].toggle.value);
        }

        public void OnChangeMusicToggle()
        {
            // On sets volume 100 and fades the toggle to alpha 0.1; off sets volume 0 and restores
            // full alpha. The setting is saved either way.
            if (UIToggle.current && UIToggle.current.value)
            {
                GameSetting.Instance.musicVolume = 100;
                TweenAlpha.Begin(soundToggle.gameObject, 0.0f, 0.1f, 0.0f);
            }
            else
            {
                GameSetting.Instance.musicVolume = 0;
                TweenAlpha.Begin(soundToggle.gameObject, 0f, 1f, 0f);
            }

            GameSetting.Save();
            GameMain.Instance.MuteMusic(!UIToggle.current.value);
        }

        public void OnChangeEffectToggle()
        {
            if (UIToggle.current && UIToggle.current.value)
            {
                GameSetting.Instance.soundVolume = 100;
                TweenAlpha.Begin(effectToggle.gameObject, 0.0f, 0.1f, 0.0f);
            }
            else
            {
                GameSetting.Instance.soundVolume = 0;
                TweenAlpha.Begin(effectToggle.gameObject, 0.0f, 1.0f, 0.0f);
            }

            GameSetting.Save();
            GameMain.Instance.MuteSound(!UIToggle.current.value);
        }

        public void OnChangeCameraRotationToggle()
        {
            // Inverted: a checked toggle turns rotation off.
            GameSetting.Instance.enableCameraRotation = !UIToggle.current.value;
            GameSetting.Save();

            // The live camera is only updated in town with an RTS camera input; elsewhere the
            // setting is only saved.
            if (TownMain.Instance && TownMain.Instance.rtsCameraInput)
            {
                TownMain.Instance.rtsCameraInput.AllowRotate = GameSetting.Instance.enableCameraRotation;
                if (!GameSetting.Instance.enableCameraRotation)
                {
                    // Turning rotation off starts TownMain's camera reset coroutine.
                    TownMain.Instance.StartCoroutine(TownMain.Instance.ResetCamera(false));
                }

                if (!GameSetting.Instance.enableCameraRotation)
                {
                    TweenAlpha.Begin(cameraRotationToggle.gameObject, 0.0f, 0.1f, 0.0f);
                }
                else
                {
                    TweenAlpha.Begin(cameraRotationToggle.gameObject, 0.0f, 1.0f, 0.0f);
                }
            }
        }

        public void OnClick_TestOption()
        {
            // Closes the options popup, then opens the dev options popup with no parameters.
            this.Close();
            PopupUI.CreateAsync<PopupOptionDev>(new object[] { });
        }
    }
}
