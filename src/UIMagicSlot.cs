/*
 * Drives one magic slot in two modes. The PM_Magic overload of Init is a casting mode that shows a
 * live countdown until the cast ends. The id/level overload is a catalogue mode that shows the
 * equip or level-up price. The countdown runs as a coroutine held in castingRoutine that polls
 * GameTime once per real-time second, updates a mm:ss label and a fill bar, and switches to
 * finished visuals when time runs out. UpgradeSelect ticks the toggle and fills a current/next
 * level comparison; slot button clicks are passed to onClickSlot with the slot itself.
 */
using System;
using System.Collections;
using UnityEngine;

namespace TalvoVia
{
    public class UIMagicSlot : MonoBehaviour
    {
        public UISprite nameSprite;
        public UILabel nameLabel;
        public UILabel priceLabel;
        public UILabel descLabel;
        public UISprite iconSprite;
        public UISprite bgSprite;
        public UISprite selectSprite;
        public UIToggle selectToggle;
        public UITable currentMagicTable;
        public UILabel currentMagicLabel;
        public UILabel currentDescLabel;
        public UITable nextMagicTable;
        public UILabel nextMagicLabel;
        public UILabel nextDescLabel;
        public UISprite fillSprite;
        public UILabel remainTimeLabel;
        public UIButton slotButton;
        public GameObject selectObj;
        public UILabel castDoneLabel;
        public GameObject upgradeEffect;

        /// <summary>
        /// Optional listener; OnClickSlot passes it this slot and does nothing when it is null.
        /// </summary>
        public Action<UIMagicSlot> onClickSlot;
        /// <summary>
        /// Shared by both Init overloads, SetDetail and the Casting coroutine. The id/level
        /// overload writes id and level into this object, creating one only if none exists.
        /// </summary>
        public PM_Magic mMagic;
        private Coroutine castingRoutine;

        private void Awake()
        {
            // slotButton must be assigned, as it is used without a check. The click is wired only
            // when a new UIEventTrigger is added here; an existing trigger is left as it is.
            UIEventTrigger eventTrigger = slotButton.GetComponent<UIEventTrigger>();
            if (eventTrigger == null)
            {
                eventTrigger = slotButton.gameObject.AddComponent<UIEventTrigger>();
                EventDelegate.Set(eventTrigger.onClick, OnClickSlot);
            }
        }

        private void OnEnable()
        {
            if (upgradeEffect)
            {
                // Each time the slot is shown, the upgrade effect starts hidden; ShowEffect turns
                // it back on.
                upgradeEffect.SetActive(false);
            }
        }

        /// <summary>
        /// Casting-state setup. Each call stops any running Casting coroutine, and when unlocked
        /// with a magic it starts a new one, so only one countdown runs at a time.
        /// </summary>
        public void Init(PM_Magic magic, bool isLock)
        {
            if (castingRoutine != null)
            {
                StopCoroutine(castingRoutine);
                castingRoutine = null;
            }
            mMagic = magic;
            if (!isLock && mMagic != null)
            {
                if (nameLabel)
                {
                    nameLabel.text = string.Format("Lv.{0} {1}", mMagic.level, Localization.GetText(mMagic.id));
                }
                if (descLabel)
                {
                    descLabel.text = string.Empty;
                }
                if (iconSprite)
                {
                    iconSprite.cachedGameObject.SetActive(true);
                    // The icon sprite name is the magic id in lower case, so atlas sprite names
                    // have to match ids in that form.
                    iconSprite.spriteName = mMagic.id.ToLower();
                }

                if (priceLabel)
                {
                    // Casting mode always shows a price of "0", formatted with the same thousands
                    // pattern as the other price texts.
                    priceLabel.text = 0.ToString("#,##0");
                }

                if (slotButton)
                {
                    slotButton.gameObject.SetActive(true);
                }
                if (castDoneLabel)
                {
                    castDoneLabel.cachedGameObject.SetActive(false);
                }
                if (nameSprite)
                {
                    nameSprite.cachedGameObject.SetActive(true);
                    nameSprite.spriteName = "box_16";
                }
                if (bgSprite)
                {
                    bgSprite.spriteName = "frame_heroskill4";
                }
                if (remainTimeLabel)
                {
                    remainTimeLabel.text = string.Empty;
                }
                // Started only after mMagic is set, because Casting reads its id, level and
                // castEndTime on every tick.
                castingRoutine = StartCoroutine(Casting());
            }
            else
            {
                if (nameSprite)
                {
                    nameSprite.cachedGameObject.SetActive(false);
                }
                if (nameLabel)
                {
                    nameLabel.text = string.Empty;
                }
                if (descLabel)
                {
                    // A locked slot asks for an upgrade, while an unlocked slot with no magic
                    // reads as available for casting.
                    descLabel.text = isLock ? Localization.GetText("UI_NEED_RUINS_UPGRADE") : Localization.GetText("UI_MAGIC_CAST_ABLE");
                }
                if (bgSprite)
                {
                    bgSprite.spriteName = isLock ? "frame_heroskill5" : "frame_heroskill4";
                }
                if (iconSprite)
                {
                    iconSprite.cachedGameObject.SetActive(false);
                }
                if (priceLabel)
                {
                    priceLabel.text = string.Empty;
                }
                if (slotButton)
                {
                    slotButton.gameObject.SetActive(false);
                }
                if (castDoneLabel)
                {
                    castDoneLabel.cachedGameObject.SetActive(false);
                }
                if (remainTimeLabel)
                {
                    remainTimeLabel.text = string.Empty;
                }
                if (fillSprite)
                {
                    fillSprite.fillAmount = 0f;
                }
            }
        }

        /// <summary>
        /// Catalogue-mode setup that overwrites id and level on mMagic in place. An empty or null
        /// id marks the slot as not acquired: the button is hidden and the upgrade-needed text is
        /// shown. This overload does not stop a running Casting coroutine.
        /// </summary>
        public void Init(string id, int level, bool isCast = false)
        {
            if (mMagic == null)
            {
                mMagic = new PM_Magic();
            }
            mMagic.id = id;
            mMagic.level = level;

            if (nameSprite)
            {
                nameSprite.spriteName = string.IsNullOrEmpty(id) ? "box_18" : "box_16";
            }
            if (nameLabel)
            {
                nameLabel.text = string.IsNullOrEmpty(id) ? Localization.GetText("UI_NOT_ACQUISITION") : string.Format("Lv.{0} {1}", mMagic.level, Localization.GetText(mMagic.id));
            }
            if (descLabel)
            {
                descLabel.text = string.Empty;
            }
            if (iconSprite)
            {
                iconSprite.spriteName = string.IsNullOrEmpty(id) ? null : id.ToLower();
            }
            if (bgSprite)
            {
                bgSprite.spriteName = string.IsNullOrEmpty(id) ? "frame_heroskill2" : "frame_heroskill1";
            }
            if (priceLabel)
            {
                MagicData magicData = DataManager.GetMagicData(mMagic.id);
                if (isCast)
                {
                    // magicDefs is indexed by level minus one, so level 1 reads entry 0. The equip
                    // price belongs to the current level.
                    priceLabel.text = (magicData != null ? magicData.magicDefs[mMagic.level - 1].equipPrice : 0).ToString("#,##0");
                }
                else
                {
                    // The next level is capped at the length of the first magicData entry's
                    // magicDefs, not this magic's own record. For example, with 10 defs level 10
                    // stays 10 and level 4 becomes 5, and the level-up price is then read from
                    // entry nextLv - 1.
                    int nextLv = mMagic.level == DataManager.magicData[0].magicDefs.Length ? mMagic.level : mMagic.level + 1;
                    priceLabel.text = (magicData != null ? magicData.magicDefs[nextLv - 1].levelUpPrice : 0).ToString("#,##0");
                }
            }
            if (slotButton)
            {
                slotButton.gameObject.SetActive(!string.IsNullOrEmpty(id));
            }

            // This runs after the earlier clear of descLabel, so the final text is the
            // upgrade-needed message for an empty id and empty otherwise.
            if (descLabel)
            {
                descLabel.text = string.IsNullOrEmpty(id) ? Localization.GetText("UI_NEED_RUINS_UPGRADE") : string.Empty;
            }
        }

        /// <summary>
        /// Fills the current and next level comparison for mMagic, using the same capped next level
        /// as the catalogue price, so at max level both sides show the same level. Both tables are
        /// flagged to reposition because the new description text can change their layout.
        /// </summary>
        private void SetDetail()
        {
            if (mMagic == null)
            {
                return;
            }
            if (nameLabel)
            {
                nameLabel.text = string.Format("Lv.{0} {1}", mMagic.level, Localization.GetText(mMagic.id));
            }
            if (currentMagicLabel)
            {
                currentMagicLabel.text = string.Format("Lv.{0} {1}", mMagic.level, Localization.GetText(mMagic.id));
            }
            if (currentDescLabel)
            {
                currentDescLabel.text = ActiveSkill.GetMagicDescription(mMagic.id, mMagic.level);
            }
            int nextLv = mMagic.level == DataManager.magicData[0].magicDefs.Length ? mMagic.level : mMagic.level + 1;
            if (nextMagicLabel)
            {
                nextMagicLabel.text = string.Format("Lv.{0} {1}", nextLv, Localization.GetText(mMagic.id));
            }
            if (nextDescLabel)
            {
                nextDescLabel.text = ActiveSkill.GetMagicDescription(mMagic.id, nextLv);
            }
            if (currentMagicTable)
            {
                currentMagicTable.repositionNow = true;
            }
            if (nextMagicTable)
            {
                nextMagicTable.repositionNow = true;
            }
            MagicData magicData = DataManager.GetMagicData(mMagic.id);
            if (priceLabel)
            {
                priceLabel.text = (magicData != null ? magicData.magicDefs[nextLv - 1].levelUpPrice : 0).ToString("#,##0");
            }
        }

        /// <summary>
        /// Marks this slot as selected through its toggle, then refreshes the comparison labels and
        /// level-up price.
        /// </summary>
        public void UpgradeSelect()
        {
            if (selectToggle)
            {
                selectToggle.value = true;
            }
            SetDetail();
        }

        private IEnumerator Casting()
        {
            // One wait object is reused for every tick. WaitForSecondsRealtime ignores
            // Time.timeScale, so the countdown keeps running while the game is paused.
            WaitForSecondsRealtime wait = new WaitForSecondsRealtime(1f);
            MagicData magicData = DataManager.GetMagicData(mMagic.id);
            // The loop ends at once if no MagicData is found for the id; the code after the loop
            // then clears the timer label and the fill.
            while (magicData != null && mMagic != null)
            {
                float remainTime = GameTime.GetRemainTime(mMagic.castEndTime);
                int time = magicData.magicDefs[mMagic.level - 1].equipTime;
                // Remaining time is clamped to the level's equipTime so the fill never exceeds 1.
                // For example, with equipTime 300 and 125 seconds left, the label reads "02:05"
                // and the fill is about 0.42.
                remainTime = remainTime > time ? time : remainTime;
                if (remainTimeLabel)
                {
                    remainTimeLabel.text = $"{(int)(remainTime / 60):D2}:{(int)(remainTime % 60):D2}";
                }
                if (fillSprite)
                {
                    fillSprite.fillAmount = remainTime / time;
                }
                // When time is up the slot shows the done label and the finished name and frame
                // sprites, then leaves the loop, and the code after it blanks the timer and fill.
                if (remainTime <= 0)
                {
                    if (castDoneLabel)
                    {
                        castDoneLabel.cachedGameObject.SetActive(true);
                    }
                    if (nameSprite)
                    {
                        nameSprite.spriteName = "box_17";
                    }
                    if (bgSprite)
                    {
                        bgSprite.spriteName = "frame_heroskill3";
                    }
                    break;
                }
                yield return wait;
            }
            if (remainTimeLabel)
            {
                remainTimeLabel.text = string.Empty;
            }
            if (fillSprite)
            {
                fillSprite.fillAmount = 0f;
            }
        }

        public void ShowEffect()
        {
            if (upgradeEffect)
            {
                // Turning the object off and on again restarts it, so the effect replays even when
                // it is already active.
                upgradeEffect.SetActive(false);
                upgradeEffect.SetActive(true);
            }
        }

        public void OnClickSlot()
        {
            if (onClickSlot != null)
            {
                onClickSlot(this);
            }
        }
    }
}
