/*
 * Shared top frame that holds the title, the resource counters and a stack of menus. Create builds
 * the frame once, keeps it in the static current, and routes each menu request to CreateMenu.
 * CreateMenu either revives a kept previous menu, re-inits the current one, or creates a new one
 * asynchronously; SetMenu pushes the old menu and fades it out. ChangeMenu and CloseCurrentMenu go
 * back a level, re-init with the parameters stored in mParamsDic, and destroy the frame once the
 * stack is empty. Input is blocked while a menu is created asynchronously.
 */
using UnityEngine;
using DG.Tweening;
using System.Collections.Generic;

namespace TalvoVia {

public class TopFrameUI : UI 
{
	[System.Serializable]
	public class ResourceInfo
	{
		public UILabel label       = null;
		public UIButton purchaseButton = null;
	}
	
	/// <summary>
	/// Stays null until the first Create callback finishes; it is cleared again when the frame
	/// returns to the first screen.
	/// </summary>
	public static TopFrameUI	current;
			UI mCurrentMenu;
			/// <summary>
			/// Menus beneath the current one: SetMenu pushes them and closing pops them.
			/// </summary>
			Stack<UI>	mMenuStack = new Stack<UI>();
			/// <summary>
			/// Last parameters per menu, written on create or UpdateMenu and replayed by
			/// ChangeMenu's Init.
			/// </summary>
			Dictionary<UI, object[]>	mParamsDic = new Dictionary<UI, object[]>();
	
	public UILabel titleLabel;
	public UITable resourceTable;
	public ResourceInfo[] resourceInfo;
	
	/// <summary>
	/// Menu hidden by ChangeMenu and kept for one reuse by CreateMenu; it is destroyed when
	/// replaced or when the frame is disabled.
	/// </summary>
	public UI prevMenu { get; protected set; }
	
	public static void Create <CREATE_UI> (params object[] parms) where CREATE_UI : UI {

		if (current == null) {
			
			NetworkingUI.Instance.BlockInput(true);

			Singleton<UIManager>.Instance.CreateAsync<TopFrameUI>((topFrameUI, p) => {

				// 바로 위에 씬
				topFrameUI.mCurrentMenu = Singleton<UIManager>.Instance.GetLastUI();
				topFrameUI.CreateMenu<CREATE_UI>(p);
				current = topFrameUI;

				NetworkingUI.Instance.BlockInput(false);
				
			}, parms);
		}
		else {
			current.CreateMenu<CREATE_UI>(parms);
		}
	}
	
	/// <summary>
	/// Starts transparent; the first new menu fades the panel in, and SetTitleText fades the title
	/// in.
	/// </summary>
	void Awake() {
		if (titleLabel) {
			titleLabel.alpha = 0;
		}
		GetComponent<UIPanel>().alpha = 0f;
	}
	
	void Start()
	{//初期値
		resourceInfo[0].label.text = Avatar.Instance.scroll.ToString();
		resourceInfo[1].label.text = Avatar.Instance.candy.ToString();
		resourceInfo[2].label.text = Avatar.Instance.relic.ToString();
		resourceInfo[3].label.text = Avatar.Instance.gold.ToString();
		resourceInfo[4].label.text = Avatar.Instance.gem.ToString();
	}

	/// <summary>
	/// Binds the resource values to these labels so later changes show up in the frame.
	/// </summary>
	void OnEnable()
	{//ページ遷移時(値の更新)
		Avatar.Instance.scroll.uiLabel = resourceInfo[0].label;
		Avatar.Instance.candy.uiLabel  = resourceInfo[1].label;
		Avatar.Instance.relic.uiLabel  = resourceInfo[2].label;
		Avatar.Instance.gold.uiLabel   = resourceInfo[3].label;
		Avatar.Instance.gem.uiLabel    = resourceInfo[4].label;
	}

	void OnDisable() {
		
		if (prevMenu != null && Singleton<UIManager>.Instance != null) {
			Singleton<UIManager>.Instance.Destroy(prevMenu);
		}
		
		Resources.UnloadUnusedAssets();
	}

	public void CreateMenu <T> (params object[] parms) where T : UI {

		// Order matters: a kept prevMenu of type T is revived first, then a current menu of type T
		// is only re-initialized, and only otherwise is a new menu created.
		if (prevMenu is T) {
			prevMenu.gameObject.SetActive (true);
			mParamsDic[prevMenu] = parms;
			prevMenu.Init (parms);
			SetMenu (prevMenu);
			prevMenu = null;
		}
		else if (mCurrentMenu is T) {
			mCurrentMenu.Init (parms);
		}
		else {
			if (prevMenu != null) {
				Singleton<UIManager>.Instance.Destroy (prevMenu);
				prevMenu = null;
			}
			
			NetworkingUI.Instance.BlockInput (true);	
			Singleton<UIManager>.Instance.CreateAsync <T> ((newUI, p) => {
				if(GetComponent<UIPanel>().alpha == 0)
				{ this.DOFade(1f, 0.2f); }
				mParamsDic[newUI] = parms;
				SetMenu(newUI);
				NetworkingUI.Instance.BlockInput (false);
			}, parms);

		}
	}

	void SetMenu(UI menu) {
		if(mCurrentMenu != null)
		{
			mMenuStack.Push(mCurrentMenu);
			// Captures the GameObject so the fade callback deactivates the old menu even after
			// mCurrentMenu has changed.
			GameObject fadeTargetObj = mCurrentMenu.gameObject;
			mCurrentMenu.DOFade(0f, 0.2f).OnComplete(()=>{
				fadeTargetObj.SetActive(false);
			});
		}

		mCurrentMenu = menu;
	}

	public void ChangeMenu(UI ui)
	{
		if (mCurrentMenu != null) {
			if(prevMenu != null)
				{
					Singleton<UIManager>.Instance.Destroy(prevMenu);
					prevMenu = null;
				}

			prevMenu = mCurrentMenu;
			prevMenu.gameObject.SetActive(false);
		}
		
		mCurrentMenu = ui;
		mCurrentMenu.gameObject.SetActive(true);
		mCurrentMenu.DOFade(1f, 0f); // Max 상태로 초기화

		object[] parms;
		// Without stored parameters, parms stays null and Init receives null.
		mParamsDic.TryGetValue(mCurrentMenu, out parms);
		mCurrentMenu.Init(parms);

		// 첫화면으로 돌아옴
		if(mMenuStack.Count == 0)
		{
			current = null;
			Singleton<UIManager>.Instance.Destroy(this);
		}
	}

	public void UpdateMenu <T> (params object[] parms) where T : UI {

		if(mCurrentMenu is T)
		{
			mParamsDic[mCurrentMenu] = parms;
		}

	}
	
	private void SetTitleText(UI menu) {
		// The title key comes from the type name: a ShopUI menu uses "UI_SHOPUI".
		SetTitleText (Localization.GetText("UI_" + menu.GetType().Name.ToUpper()));
	}

	public void SetTitleText(string text) {
		titleLabel.text = text;
		if(titleLabel.alpha == 0)
			{ titleLabel.DOFade(1f, 0.1f); }
	}

	public void SetActiveResources(bool isScroll = true, bool isCandy = true, bool isRelic = false, bool isGold = true, bool isGem = true)
	{
		// Children 0 to 4 follow the same order as resourceInfo: scroll, candy, relic, gold, gem.
		resourceTable.transform.GetChild(0).gameObject.SetActive(isScroll);
		resourceTable.transform.GetChild(1).gameObject.SetActive(isCandy);
		resourceTable.transform.GetChild(2).gameObject.SetActive(isRelic);
		resourceTable.transform.GetChild(3).gameObject.SetActive(isGold);
		resourceTable.transform.GetChild(4).gameObject.SetActive(isGem);
		resourceTable.repositionNow = true;
	}

	public T GetCurrentMenu <T> () where T:UI  {
		return mCurrentMenu as T;
	}

	public T GetMenu <T> () where T:UI {
		
		// Searches the stacked menus, from the most recently pushed, and returns the first of type
		// T.
		foreach (UI menu in mMenuStack) {
			if(menu is T) {
				return (T)menu as T;
			}
		}
		return null;
	}

	public void CloseCurrentMenu()
	{
		ChangeMenu (mMenuStack.Pop());
	}
	
	/// <summary>
	/// Destroys the current menu and every stacked menu except the bottom one, which is shown at
	/// full alpha before the frame destroys itself.
	/// </summary>
	public void CloseAllMenu()
	{
		Singleton<UIManager>.Instance.Destroy(mCurrentMenu);

		while(true)
		{
			UI menu = mMenuStack.Pop();
			if(mMenuStack.Count == 0)
			{
				menu.gameObject.SetActive(true);
				menu.DOFade(1f, 0f);
				current = null;
				Singleton<UIManager>.Instance.Destroy(this);	
				break;
			}
			Singleton<UIManager>.Instance.Destroy(menu);
		}
	}
	
	public void ShowPurchaseButton(bool show) {
		foreach (ResourceInfo info in resourceInfo) {
			// The labels sit at x 110 while the purchase buttons show and at 125 otherwise.
			info.label.cachedTransform.localPosition = new Vector3(show ? 110f : 125f, 0f);
			info.purchaseButton.gameObject.SetActive(show);
		}
	}

	public void SetAlpha(float alpha) {
		// Any exception from either panel is ignored.
		try {
			GetComponent<UIPanel>().alpha = alpha;
			mCurrentMenu.GetComponent<UIPanel>().alpha = alpha;
		}
		catch {
		}
	}
	
	public void Onclick_BackButton() {
		
		// Outside a battle mode this only goes back one menu; otherwise it leaves town, destroys
		// the frame and switches to Town mode.
		if(Battle.mode == eBattleMode.None) {
			CloseCurrentMenu();
		}
		else {
			TownMain.Instance.Leave(()=> {
				Singleton<UIManager>.Instance.Destroy(this);
				Singleton<GameMain>.Instance.SetMode(eGameMode.Town);
			});
		}
	}
	
	public void OnClick_OptionButton() {
		TownUI townUI = Singleton<UIManager>.Instance.GetUI<TownUI>();
		if(townUI) {
			townUI.OnClick_OptionButton();
		}
	}
	
	public void OnClick_GoldButton() {
		Create <ShopUI> (eShopCategory.Resource, eShopResourceCategory.Gold);
	}

	public void OnClick_ScrollButton() {
		Create <ShopUI> (eShopCategory.Resource, eShopResourceCategory.Scroll);
	}
	
	public void OnClick_CandyButton() {
		Singleton<Network>.Instance.ResourceGetRequest (eResourceType.Candy);
	}
	
	public void OnClick_GemButton() {
		Create <ShopUI> (eShopCategory.Resource, eShopResourceCategory.Gem);
	}
}
}
