/*
 * Fills a player profile panel: name, guild, level, race frame, experience bar, optional point
 * text and hero thumbnail. Packet-based Init overloads convert the packet to a Player and forward
 * to the main Init, which calls SetThumbnail last. A lighter Init takes raw values and sets only
 * name, guild text, level, frame and an optional unit thumbnail. Every reference is null-checked,
 * so a prefab can leave out any part.
 */
using UnityEngine;

namespace TalvoVia
{
    public class UIPlayerProfile : MonoBehaviour
    {
        public UITexture profileTexture;
        public UISprite raceSprite;
        public UISprite guildMarkSprite;
        public UISprite guildMarkBgSprite;
        public UILabel nameLabel;
        public UILabel guildLabel;
        public UILabel levelLabel;
        public UILabel thumbnailName;
        public UIProgressBar expProgressBar;
        public UILabel pointLabel;

        public void Init(PM_Player _PM_Player, bool isWhite = true)
        {
            Init(Player.FromPacket(_PM_Player), isWhite);
        }

        /// <summary>
        /// Same as the packet overload, plus the point label formatted by
        /// Localization.GetNumberText.
        /// </summary>
        public void Init(PM_Player _PM_Player, int point, bool isWhite = true)
        {
            Init(Player.FromPacket(_PM_Player), isWhite);

            if (pointLabel)
            {
                pointLabel.text = Localization.GetNumberText(point);
            }
        }

        public void Init(Player playerInfo, bool isWhite = true)
        {
            if (nameLabel)
            {
                nameLabel.text = playerInfo.name;
            }

            // All the guild visuals, the mark sprites included, are updated only when guildLabel
            // is assigned.
            if (guildLabel)
            {
                if (playerInfo.guildJoinState != eGuildJoinState.Join)
                {
                    if (guildLabel)
                    {
                        guildLabel.text = Localization.GetText("UI_NO_GUILD");
                    }
                    // A player who has not joined gets the generic guild icon with its background
                    // hidden; this branch does not reactivate guildMarkSprite.
                    if (guildMarkSprite)
                    {
                        guildMarkSprite.spriteName = "icon_guild";
                    }
                    if (guildMarkBgSprite)
                    {
                        guildMarkBgSprite.gameObject.SetActive(false);
                    }
                }
                else
                {
                    if (guildLabel)
                    {
                        guildLabel.text = playerInfo.guildName;
                    }
                    if (guildMarkSprite)
                    {
                        guildMarkSprite.gameObject.SetActive(true);
                        // The same guild mark value gives the mark sprite with true and its
                        // background sprite with false.
                        guildMarkSprite.spriteName = Avatar.Instance.GetGuildMark(playerInfo.guildMark, true);
                    }
                    if (guildMarkBgSprite)
                    {
                        guildMarkBgSprite.gameObject.SetActive(true);
                        guildMarkBgSprite.spriteName = Avatar.Instance.GetGuildMark(playerInfo.guildMark, false);
                    }
                }
            }

            if (levelLabel)
            {
                levelLabel.text = "Lv." + playerInfo.level.ToString();
            }

            if (raceSprite)
            {
                // The race frame sprite name is "frame_" plus the lower-case race name, for
                // example frame_lucia for Lucia.
                raceSprite.spriteName = string.Format("frame_{0}", playerInfo.race.ToString().ToLower());
            }

            if (expProgressBar)
            {
                // The bar follows the local Avatar rather than playerInfo. The level is clamped to
                // 1..table length and used as a 1-based row, so level 0 reads row 0 and a level
                // above the table reads the last row. Example: expNextLevel 300 and row exp 1200
                // give a value of 0.25.
                int lvIndex = Mathf.Clamp(Avatar.Instance.level, 1, DataManager.playerData.Length);
                float exp = (float)Avatar.Instance.expNextLevel / (float)DataManager.playerData[lvIndex - 1].exp;
                expProgressBar.value = exp;
            }

            SetThumbnail(playerInfo);
        }

        /// <summary>
        /// Takes raw values instead of a Player: an empty or null guild name shows the no-guild
        /// text, and no guild mark or experience bar is touched.
        /// </summary>
        public void Init(int level, eRaceType race, string name, string guildName, UnitData unitData = null)
        {
            if (nameLabel)
            {
                nameLabel.text = name;
            }
            if (guildLabel)
            {
                if (string.IsNullOrEmpty(guildName))
                {
                    guildLabel.text = Localization.GetText("UI_NO_GUILD");
                }
                else
                {
                    guildLabel.text = guildName;
                }
            }

            if (levelLabel)
            {
                levelLabel.text = "Lv." + level.ToString();
            }

            if (raceSprite)
            {
                raceSprite.spriteName = string.Format("frame_{0}", race.ToString().ToLower());
            }

            if (profileTexture)
            {
                // The thumbnail is set only when unitData is given; otherwise the texture keeps
                // whatever it had.
                if(unitData != null)
                    Singleton<UIManager>.Instance.SetUnitThumbnail(profileTexture, unitData);
            }
        }

        /// <summary>
        /// Uses the player's chosen thumbnail hero when it exists in the data. Otherwise it falls
        /// back to a default hero for the race: Lucia, Union and Abyss map to fixed identifiers,
        /// and any other race looks up an empty identifier.
        /// </summary>
        public void SetThumbnail(Player info)
        {
            if (profileTexture)
            {
                HeroData heroData = DataManager.GetHeroData(info.thumbnailId);
                if (heroData != null)
                {
                    Singleton<UIManager>.Instance.SetUnitThumbnail(profileTexture, heroData);
                }
                else
                {
                    string strIdentifier = string.Empty;
                    switch (info.race)
                    {
                        case eRaceType.Lucia:
                            strIdentifier = "Valkyrie";
                            break;
                        case eRaceType.Union:
                            strIdentifier = "Immortal";
                            break;
                        case eRaceType.Abyss:
                            strIdentifier = "RedWitch";
                            break;
                    }

                    heroData = DataManager.GetHeroData(strIdentifier);
                    if (heroData != null)
                    {
                        Singleton<UIManager>.Instance.SetUnitThumbnail(profileTexture, heroData);
                    }
                }

                if (thumbnailName)
                {
                    // The name label uses whichever hero was found, and it is coloured by
                    // UIManager for that hero.
                    thumbnailName.text = heroData.fullName;
                    UIManager.SetHeroNameLabelColor(thumbnailName, heroData);
                }
            }
        }

        public void OnClick_ThumbnailButton()
        {
            PopupUI.CreateAsync<PopupThumbnailSelect>();
        }
    }
}
