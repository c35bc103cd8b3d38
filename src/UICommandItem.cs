/*
 * Shows a bottom command bar for the selected building and builds its buttons from the building's
 * state. Create loads the bar prefab asynchronously and instantiates it, and the new instance
 * registers itself as Current in Awake; the static Show and Hide forward to that instance and do
 * nothing before it exists. _Show picks the commands that apply, adds each through AddButton,
 * which reuses pooled UICommandItem objects, then lays them out with ButtonReposition and slides
 * the bar up. A click calls OnClick_CommandItem with the command type captured for that button,
 * and each UICommandItem reads the static building every frame to refresh its price and enabled
 * state.
 */
namespace TalvoVia
{
    using UnityEngine;
    using System.Collections.Generic;
    using System.Linq;

    public class UICommandBar : MonoBehaviour
    {
        /// <summary>
        /// Assigned in Awake and null until a bar instance has awoken, so Show and Hide called
        /// before then do nothing.
        /// </summary>
        public static UICommandBar Current = null;

        /// <summary>
        /// Set true by _Show and false by _Hide and Start; nothing in this class reads it.
        /// </summary>
        public static bool Visible = false;
        /// <summary>
        /// Static so that UICommandItem.LateUpdate can read it. _Show assigns it and every click
        /// handler uses it, so it refers to the building from the latest Show.
        /// </summary>
        public static Building building;

        /// <summary>
        /// Instantiated only when the pool has no spare item, and it must carry a UICommandItem
        /// component.
        /// </summary>
        public GameObject prefButton;
        public UILabel infoLabel;

        /// <summary>
        /// Buttons are kept across shows and never destroyed, only hidden.
        /// </summary>
        protected List<UICommandItem> commandButtonList = new List<UICommandItem>();
        /// <summary>
        /// Number of pool items used by the current button set. Reset rewinds it to 0 and each
        /// AddButton advances it by one.
        /// </summary>
        protected int commandButtonIndex = 0;

        /// <summary>
        /// Filled only when _Show receives at least two parms; otherwise the values from an earlier
        /// show stay and are passed to the Create button and to ConstructRequest.
        /// </summary>
        protected eResourceType priceType;
        protected int price;

        public static void Create(MonoBehaviour parentBehaviour)
        {
            // The instantiation runs once the asset has loaded, after Create has returned, so
            // Current is not yet set when Create returns.
            parentBehaviour.StartCoroutine(AssetBundleManager.GetAssetAsync<GameObject>("ui/prefab", "UICommandBar", (prefab) =>
                {
                    GameObject.Instantiate(prefab, parentBehaviour.transform, false);
                }));
        }

        public static void Show(Building building, params object[] parms)
        {
            // A null building is ignored, and the call is dropped while no bar exists.
            if (Current && building != null)
                Current._Show(building, parms);
        }

        public static void Hide()
        {
            if (Current)
                Current._Hide();
        }

        void Awake()
        {
            Current = this;
            // Starts at the hidden position below the screen so that the first _Show can slide it
            // up.
            transform.localPosition = GetPos(false);
        }

        void Start()
        {
            Visible = false;
        }

        public void Reset()
        {
            // Only rewinds the cursor; the next AddButton hides the pool items past it.
            commandButtonIndex = 0;
        }

        public UICommandItem AddButton(string text, eResourceType _payType, int buyPrice, CommandItemType ct)
        {
            // Reuses the pool item at the cursor or creates one, configures it, and then hides
            // every pool item after it. Example: a previous show used 4 items; the first AddButton
            // of the next show reuses item 0 and hides items 1 to 3, so after each call only the
            // items added so far are active.
            UICommandItem item;
            if (commandButtonIndex < commandButtonList.Count)
            {
                item = commandButtonList[commandButtonIndex];
                // Gives the reused button a fresh onClick list so that the command from its
                // previous use does not stay attached.
                item.button.onClick = new List<EventDelegate>();
            }
            else
            {
                GameObject go = Instantiate(prefButton, Vector3.zero, Quaternion.identity) as GameObject;
                item = go.GetComponent<UICommandItem>();
                // Parents the new item to the bar and resets its scale and position, because it
                // was instantiated at the world origin.
                go.transform.SetParent(transform);
                go.transform.localScale = Vector3.one;
                go.transform.localPosition = Vector3.zero;

                commandButtonList.Add(item);
            }
            
            commandButtonIndex++;
           
            item.gameObject.SetActive(true);
            item.Init(text, _payType, buyPrice, ct);

            // ct is captured per call, so each button reports its own command type.
            EventDelegate.Set(item.button.onClick, () =>
            {
                OnClick_CommandItem(ct);    
            });

            for (int i = commandButtonIndex; i < commandButtonList.Count; i++)
            {
                commandButtonList[i].gameObject.SetActive(false);
            }
          
            return item;
        }

        public void ButtonReposition()
        {
            // Relies on the active items being the first count entries of the list, which
            // AddButton keeps true.
            int count = commandButtonList.Count(c => c.gameObject.activeSelf);

            // Centres the row with a step of 114. Example: count 3 starts xPos at -114, so the
            // buttons land at -114, 0 and 114.
            float xPos = (count - 1) * 114 * -0.5f;

            for (int i = 0; i < count; i++)
            {
                // Each button is placed 214 below its slot and tweened up to y 0 over 0.2 seconds.
                // The delay grows by 0.1 seconds per index, so the buttons rise one after another.
                Vector3 trick = new Vector3(xPos, 0f);
                Vector3 toPos = new Vector3(xPos, -214f);
                
                xPos += 114;

                commandButtonList[i].transform.localPosition = toPos;
                
                var btnTween = TweenPosition.Begin(commandButtonList[i].gameObject, 0.2f, trick);
                btnTween.delay = 0.1f * i;
            }
        }

        public void ConfirmUpgradeCancel()
        {
            // Runs as the OK callback of the upgrade-cancel message box. It sends the cancel,
            // hides the bar, then closes that message box if one is open.
            building.UpgradeCancelRequest();
            Hide();

            var popup = Singleton<UIManager>.Instance.GetUI<PopupMessageBox>();
            if (popup != null)
                popup.Close(false);
        }

        public void OnClick_CommandItem(CommandItemType commandType)
        {
            // Disables the clicked button against repeated clicks. It is turned back on at the end
            // only when enableInput is set; otherwise it stays off until AddButton reuses it,
            // because Init calls SetEnable(true).
            if (UIButton.current != null)
                UIButton.current.isEnabled = false;

            bool enableInput = false; // 내부에서 버튼 인풋 켜줄 것인지

            // A building that has not landed and has no uid is still being placed. Only Create and
            // CreateCancel act on it, and all other commands are ignored.
            if (building.onceLanded == false && string.IsNullOrEmpty(building.uid))
            {
                switch (commandType)
                {
                    case CommandItemType.Create:
                        Hide();
                        // Uses priceType and price taken from the Show parms.
                        building.ConstructRequest(priceType, price);
                        break;

                    case CommandItemType.CreateCancel:
                        TownMain.Instance.DeleteBuilding();
                        Singleton<Network>.Instance.BuildingConstructRequest_Send();
                        break;
                }
            }
            else
            {
                switch (commandType)
                {
                    case CommandItemType.Info:
                        PopupUI.CreateAsync<PopupBuildingManagement>(PopupBuildingManagement.UseType.Information, building);
                        break;

                    case CommandItemType.Upgrade:
                        PopupUI.CreateAsync<PopupBuildingManagement>(PopupBuildingManagement.UseType.Upgrade, building);
                        break;

                    case CommandItemType.UpgradeCancel:
                        // The OK button routes to ConfirmUpgradeCancel, and the bar stays open
                        // until then.
                        PopupMessageBox.Show(Localization.GetText("UI_CAUTION"), Localization.GetText("UI_UPGRADECANCEL"), eMessageBoxType.OK_CANCEL, ConfirmUpgradeCancel);
                        break;

                    case CommandItemType.UpgradeFinish:
                        // Hides the bar only when UpgradeInstant returns true.
                        if (building.UpgradeInstant())
                        {
                            Hide();
                        }
                        break;

                    case CommandItemType.HeroAssignment:
                        {
                            // A result of -1 or less opens no formation UI, but the building is
                            // deselected in either case.
                            int heroGroupIndex = Avatar.Instance.GetFormationHeroHallIndex(building.uid);
                            if (heroGroupIndex > -1)
                            {
                                TopFrameUI.Create<HeroFormationUI>(eFormationGroup.TownDefense, heroGroupIndex);
                            }
                            TownMain.Instance.DeselectBuilding();
                        }
                        break; 

                    case CommandItemType.HeroRevive:
                        {
                            if (building.linkedHero)
                            {
                                List<string> heroId = new List<string>();
                                heroId.Add(building.linkedHero.uid);
                                // No request is made when the price is 0 or less, and a failed gem
                                // check returns at once. The revive request itself is sent only if
                                // the player confirms the message box.
                                int price = building.linkedHero.info.GetReviveInstantPrice();
                                if (price > 0)
                                {
                                    if (!Avatar.Instance.IsEnoughResource(eResourceType.Gem, price, true))
                                    {
                                        return;
                                    }
                                    PopupMessageBox.Show(string.Empty, Localization.GetTextFormat("UI_INSTANT_REVIVAL", price), eMessageBoxType.OK_CANCEL,
                                        () =>
                                        {
                                            Singleton<Network>.Instance.HeroRevivalTimeUpdateRequest(heroId, true, price);
                                        });
                                }
                            }
                        }
                        break;

                    case CommandItemType.Collect:
                        // Ignored while production is 0 or less.
                        if (building.production > 0)
                        {
                            building.ProductCollectRequest(true);
                        }
                        break;

                    case CommandItemType.WallLineSelect:
                        // The wall commands do nothing for a building that is not a Wall.
                        if (building is Wall)
                        {
                            ((Wall)building).SelectLine();
                        }
                        break;

                    // Rotate and line upgrade turn the button back on, so it can be pressed again
                    // without rebuilding the bar.
                    case CommandItemType.WallLineRotate:
                        if (building is Wall)
                        {
                            ((Wall)building).SelectLineRotate();
                            enableInput = true;
                        }
                        break;

                    case CommandItemType.WallLineUpgrade:
                        if (building is Wall)
                        {
                            ((Wall)building).UpgradeLineRequest();
                            enableInput = true;
                        }
                        break;

                    case CommandItemType.ArmorUpgrade:
                        building.ArmorUpgradeRequest();
                        break;

                    case CommandItemType.Arena:
                        TownMain.Instance.EnterArena();
                        break;

                    case CommandItemType.HeroAssignmentForArena:
                        // Only shows a fixed system message and re-enables the button.
                        SystemMessageUI.Show("개발 중인 기능입니다.");
                        enableInput = true;
                        break;

                    case CommandItemType.Guild:
                        TopFrameUI.Create<GuildUI>();
                        break;

                    case CommandItemType.Ruins:
                        TownMain.Instance.EnterTombRaid();
                        break;

                    case CommandItemType.Magic:
                        TopFrameUI.Create<MagicUI>();
                        break;

                    case CommandItemType.DevUpgrade:
                        // Requests exactly one level up, and only while the level is below
                        // GetLevelMax.
                        if (building.level < building.GetLevelMax())
                            Network.Instance.SetBuildingLevelRequet(building.uid, building.level + 1);
                        break;

                    case CommandItemType.DevWallLineUpgrade:
                        if (building is Wall)
                        {
                            (building as Wall).DevUpgradeLineRequest();
                            enableInput = true;
                        }
                        break;
                }
            }

            if (enableInput)
            {
                if (UIButton.current != null)
                    UIButton.current.isEnabled = true;
            }
        }

        protected void _Show(Building script, params object[] parms)
        {
            gameObject.SetActive(true);

            // The price parms must be an eResourceType followed by an int; other types make the
            // casts throw InvalidCastException. A single parm is ignored.
            if (parms != null && parms.Length > 1)
            {
                priceType = (eResourceType)parms[0];
                price = (int)parms[1];
            }

            TownUI uiTown = Singleton<UIManager>.Instance.GetUI<TownUI>();
            if (uiTown)
            {
                // Hides the town menus while the bar is up.
                uiTown.HideMenuAll(false, true);
            }

            // Must be set before Reset and the AddButton calls, because the click handlers and the
            // items' LateUpdate read it.
            building = script;

            Reset();

            Visible = true;

            // Any town mode other than Normal offers only Info.
            if (TownMain.Instance.townMode != eTownMode.Normal)
            {
                AddButton("UI_INFO", eResourceType.None, 0, CommandItemType.Info);
            }
            else
            {
                // In Arena or TombRaid battle mode only a Hero Hall that is not upgrading gets a
                // button; every other building gets an empty bar.
                if (Battle.mode == eBattleMode.Arena || Battle.mode == eBattleMode.TombRaid)
                {
                    if (building.dataId == "HeroHall" && building.inUpgrade == false)
                    {
                        AddButton("UI_HERO_ASSIGNMENT", eResourceType.None, 0, CommandItemType.HeroAssignmentForArena);
                    }
                }
                else
                {
                    if (building.onceLanded == false && string.IsNullOrEmpty(building.uid))
                    {
                        // Cancel is added first so it sits on the left, and OK carries the
                        // placement price.
                        AddButton("UI_CANCEL", eResourceType.None, 0, CommandItemType.CreateCancel);
                        AddButton("UI_OK", priceType, price, CommandItemType.Create);
                    }
                    else
                    {
                        Wall _script = building as Wall;
                        // A wall with a line selection gets the line commands instead of the usual
                        // set.
                        if (_script && _script.selectWalls != null)
                        {
                            // The line price uses the lowest level among the selected walls and
                            // this wall. Example: selected levels 4, 2 and 5 with building level 3
                            // give a minLevel of 2.
                            int minLevel = _script.selectWalls.Min(w => w.level);
                            minLevel = building.level < minLevel ? building.level : minLevel;

                            int buyPrice = _script.GetUpgradeLinePrice(minLevel);

                            AddButton("UI_LINE_UPGRADE", building.data.priceType, buyPrice, CommandItemType.WallLineUpgrade);
                            AddButton("UI_WALL_LINE_ROTATE", eResourceType.None, 0, CommandItemType.WallLineRotate);

                            // Development buttons appear only when devButtonAct is set, and their
                            // text goes through Localization.GetText like the other buttons.
                            if(GameSetting.Instance.devButtonAct)
                            {
                                AddButton("라인 강제 업그레이드", eResourceType.None, 0, CommandItemType.DevWallLineUpgrade);
                            }
                        }
                        else
                        {
                            // A level 0 building gets no Info button and, during an upgrade, no
                            // Cancel button.
                            if (building.level != 0)
                            {
                                AddButton("UI_INFO", eResourceType.None, 0, CommandItemType.Info);
                            }

                            // A building with no next level definition is offered no upgrade
                            // commands.
                            if (building.defNext != null)
                            {
                                if (building.inUpgrade)
                                {
                                    if (building.level != 0)
                                    {
                                        AddButton("UI_CANCEL", eResourceType.None, 0, CommandItemType.UpgradeCancel);
                                    }

                                    // The item's LateUpdate recomputes this instant price every
                                    // frame.
                                    AddButton("UI_INSTANT", eResourceType.Gem, building.GetUpgradeInstantPrice(), CommandItemType.UpgradeFinish);
                                }
                                else
                                {
                                    // BuilderCamp and a next level with reqHallLevel 999 get no
                                    // Upgrade button.
                                    if (building.dataId != "BuilderCamp" && building.defNext != null && building.defNext.reqHallLevel != 999)
                                    {
                                        AddButton("UI_UPGRADE", building.data.priceType, building.defNext.price, CommandItemType.Upgrade);

                                        if(GameSetting.Instance.devButtonAct)
                                        {
                                            AddButton("강제 업그레이드", eResourceType.None, 0, CommandItemType.DevUpgrade);
                                        }
                                    }
                                }
                            }

                            // This else-if chain adds at most one type-specific set of buttons:
                            // named halls are checked first, then production buildings, then walls
                            // with a landed neighbour.
                            if (building.dataId == "HeroHall" && building.inUpgrade == false)
                            {
                                AddButton("UI_HERO_ASSIGNMENT", eResourceType.None, 0, CommandItemType.HeroAssignment);
                            }
                            else if (building.dataId == "ArenaHall" && building.inUpgrade == false)
                            {
                                AddButton("UI_ENTERANCE", eResourceType.None, 0, CommandItemType.Arena);
                            }
                            else if (building.dataId == "GuildHall" && building.inUpgrade == false)
                            {
                                AddButton("UI_GUILD", eResourceType.None, 0, CommandItemType.Guild);
                            }
                            else if (building.dataId == "Ruins" && building.inUpgrade == false)
                            {
                                AddButton("UI_TOMBRAID", eResourceType.None, 0, CommandItemType.Ruins);
                                AddButton("UI_PLAYER_MAGIC", eResourceType.None, 0, CommandItemType.Magic);
                            }
                            else if (building.def.productionCapacity > 0)
                            {
                                // A production building that is upgrading gets no Collect button.
                                if (!building.inUpgrade)
                                {
                                    AddButton("UI_COLLECT_NOW", building.data.productType, 0, CommandItemType.Collect);
                                }
                            }
                            else if (_script != null && _script.HasLandedNeighborWall())
                            {
                                AddButton("UI_WALL_LINE_SELECT", eResourceType.None, 0, CommandItemType.WallLineSelect);
                            }

                            // Checked after the chain above, so a Hero Hall can show both the
                            // assignment and the revival buttons.
                            if (building.dataId == "HeroHall" && building.linkedHero != null)
                            {
                                if(building.linkedHero.info.isRevive == false)
                                    AddButton("UI_REVIVAL", eResourceType.Gem, building.linkedHero.info.GetReviveInstantPrice(), CommandItemType.HeroRevive);
                            }
                        }

                        // Checked for every landed building, including walls with a line
                        // selection.
                        if (building.CheckArmorUpgrade())
                        {
                            AddButton("UI_ARMOR_UPGRADE", eResourceType.Candy, building.GetArmorUpgradePrice(), CommandItemType.ArmorUpgrade);
                        }
                    }
                }
            }
            
            // Runs after all buttons are added so that the count of active items is final.
            ButtonReposition();

            // At level 0 the label shows the localized name alone; otherwise UI_BUILDING_NAME is
            // formatted with the name and the level.
            if (building.level != 0)
            {
                infoLabel.text = Localization.GetTextFormat("UI_BUILDING_NAME",
                    Localization.GetText(building.dataId), building.level);
            }
            else
            {
                infoLabel.text = Localization.GetText(building.dataId);
            }

			var btnTween = TweenPosition.Begin(this.gameObject, 0.2f, GetPos(true));
            // TweenPosition.Begin reuses the tween component, so this clears the deactivate
            // handler that a previous _Hide may have left. Without it, a hide tween still running
            // would switch the bar off after it reappears.
            btnTween.onFinished.Clear();
			// Fades the bar to full alpha over 0.2 seconds.
			TweenAlpha.Begin(this.gameObject, 0.2f, 1f, 0f);
		}

        protected void _Hide()
        {
            // Slides the bar below the screen and deactivates the object when the tween ends,
            // while Visible turns false at once.
            var btnTween = TweenPosition.Begin(this.gameObject, 0.2f, GetPos(false));
            EventDelegate.Set(btnTween.onFinished, () =>
            {
                gameObject.SetActive(false);
            });
            // Fades to 0.1 alpha over 0.1 seconds, so the fade ends before the slide.
            TweenAlpha.Begin(this.gameObject, 0.1f, 0.1f, 0f);
            Visible = false;
        }

        private Vector3 GetPos(bool show)
        {
            // Y is measured from the screen bottom of the parent: 95 above it when shown and 200
            // below it when hidden. X is always 0.
            return new Vector3(0f, NGUIToolsExt.GetScreenBottomLeft(transform.parent).y + (show ? 95 : -200));
        }
    }

    /// <summary>
    /// A single command button. Init sets its text, price and icon, and LateUpdate keeps its price
    /// colour and Collect state current.
    /// </summary>
    public class UICommandItem : MonoBehaviour
    {
        public UIButton button;
        public UILabel priceLabel;
        public UILabel nameLabel;
        public UISprite priceSprite;
        public UISprite iconSprite;

        protected int mPrice;
        protected CommandItemType mCommandType;
        /// <summary>
        /// Last value passed to SetEnable. LateUpdate compares against it so that SetEnable runs
        /// only when the Collect state changes.
        /// </summary>
        protected bool mIsEnabled;
        protected eResourceType mPriceType = eResourceType.Gold;

        public void Init(string textId, eResourceType priceType, int price, CommandItemType commandType)
        {
            mPriceType = priceType;
            mPrice = price;
            mCommandType = commandType;
            mIsEnabled = true;

            nameLabel.text = Localization.GetText(textId);

            // Only Upgrade with a price type shows the free text for a price of 0; other commands
            // show an empty label. Prices use group separators, so 12500 reads 12,500.
            if (mPriceType != eResourceType.None && mCommandType == CommandItemType.Upgrade)
            {
                priceLabel.text = mPrice == 0 ? Localization.GetText("UI_FREE_ITEM") : mPrice.ToString("#,##0");
            }
            else
            {
                priceLabel.text = mPrice == 0 ? string.Empty : mPrice.ToString("#,##0");
            }

            // The price icon appears only for a non-zero price. Its name is icon_ plus the
            // lower-case resource type, so Gem gives icon_gem.
            priceSprite.gameObject.SetActive(mPrice != 0);
            priceSprite.spriteName = "icon_" + mPriceType.ToString().ToLower();

            string iconName = string.Empty;
            // A command type with no case here gets an empty sprite name.
            switch (mCommandType)
            {
                case CommandItemType.Create:
                    iconName = "icon_check";
                    break;

                case CommandItemType.HeroAssignment:
                case CommandItemType.HeroAssignmentForArena:
                    iconName = "icon_placement";
                    break;

                case CommandItemType.HeroRevive:
                    iconName = "icon_resurrection";
                    break;

                case CommandItemType.CreateCancel:
                case CommandItemType.UpgradeCancel:
                    iconName = "icon_cancle";
                    break;

                case CommandItemType.Info:
                    iconName = "icon_infomation";
                    break;

                case CommandItemType.Upgrade:
                case CommandItemType.WallLineUpgrade:
                case CommandItemType.DevUpgrade:
                case CommandItemType.DevWallLineUpgrade:
                    iconName = "icon_upgrade";
                    break;

                case CommandItemType.UpgradeFinish:
                    iconName = "icon_gem";
                    break;

                case CommandItemType.Collect:
                    iconName = "icon_goldstorage";
                    break;

                case CommandItemType.WallLineSelect:
                    iconName = "icon_select";
                    break;

                case CommandItemType.WallLineRotate:
                    iconName = "icon_rotation";
                    break;

                case CommandItemType.ArmorUpgrade:
                    iconName = "icon_armouron";
                    break;

                case CommandItemType.Arena:
                    iconName = "icon_arena";
                    break;

                case CommandItemType.Guild:
                    iconName = "icon_quest";
                    break;

                case CommandItemType.Ruins:
                    iconName = "icon_ruins2";
                    break;

                case CommandItemType.Magic:
                    iconName = "icon_awakening";
                    break;
            }
            iconSprite.spriteName = iconName;

            // Resets the colours and re-enables a button that OnClick_CommandItem disabled during
            // an earlier use.
            SetEnable(true);
        }

        public void LateUpdate()
        {
            // Nothing updates until Avatar.Instance exists.
            if (Avatar.Instance == null)
                return;

            if (mCommandType == CommandItemType.Collect)
            {
                // A null building counts as nothing to collect. The return skips the price
                // colouring below for Collect items.
                bool canCollect = UICommandBar.building != null && UICommandBar.building.production > 0;
                if (canCollect != mIsEnabled)
                {
                    SetEnable(canCollect);
                }
                return;
            }

            if (mCommandType == CommandItemType.UpgradeFinish)
            {
                // Recomputed every frame, so the shown price follows the building's current
                // instant price.
                mPrice = UICommandBar.building.GetUpgradeInstantPrice();
                priceLabel.text = mPrice == 0 ? Localization.GetText("UI_FREE_ITEM") : mPrice.ToString("#,##0");
            }
            else if (mCommandType == CommandItemType.HeroRevive && UICommandBar.building.linkedHero != null)
            {
                mPrice = UICommandBar.building.linkedHero.info.GetReviveInstantPrice();
                priceLabel.text = mPrice == 0 ? Localization.GetText("UI_FREE_ITEM") : mPrice.ToString("#,##0");
            }

            // Rewritten every frame for Gold, Gem and Candy prices, which replaces the gray that
            // SetEnable gives the price label; other price types keep SetEnable's colour.
            if (mPriceType == eResourceType.Gold)
            {
                priceLabel.color = Avatar.Instance.gold < mPrice ? Const.UI_LABEL_COLOR_UNABLE : Color.white;
            }
            else if (mPriceType == eResourceType.Gem)
            {
                priceLabel.color = Avatar.Instance.gem < mPrice ? Const.UI_LABEL_COLOR_UNABLE : Color.white;
            }
            else if (mPriceType == eResourceType.Candy)
            {
                priceLabel.color = Avatar.Instance.candy < mPrice ? Const.UI_LABEL_COLOR_UNABLE : Color.white;
            }
        }

        public void SetEnable(bool enable)
        {
            mIsEnabled = enable;
            button.isEnabled = enable;

            // A disabled button is tinted gray across its icon, name, price icon and price text.
            Color color = enable ? Color.white : Color.gray;
            iconSprite.color = color;
            nameLabel.color = color;
            priceSprite.color = color;
            priceLabel.color = color;
        }
    }
}
