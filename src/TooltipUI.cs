/*
 * Shows a title and description tooltip near the mouse. The single TooltipUI is created on first
 * use and re-initialized afterwards, and Hide only deactivates it.
 */
using UnityEngine;

namespace TalvoVia {
public class TooltipUI : UI {
	public UILabel		titleLabel;
	public UILabel		descLabel;
	public UISprite		backgroundSprite;

	public static void Show(string title, string desc) {
		TooltipUI tooltip = Singleton<UIManager>.Instance.GetUI<TooltipUI>();
		if(tooltip == null) {
			Singleton<UIManager>.Instance.CreateAsync<TooltipUI>(null, title, desc);
		}
		else {
			tooltip.Init (title, desc);
		}
	}
	public static void Hide() {
		TooltipUI tooltip = Singleton<UIManager>.Instance.GetUI<TooltipUI>();
		if(tooltip != null) {
			tooltip.gameObject.SetActive(false);
		}
	}
	public override void Init(params object[] parms) {
		gameObject.SetActive(true);
		titleLabel.text = parms[0] as string;
		descLabel.text = parms[1] as string;
		transform.position = Singleton<UIManager>.Instance.cachedCamera.ScreenToWorldPoint(Input.mousePosition);
		Vector3 pos = transform.localPosition;
		// Sits 40 units above the cursor unless the label would pass 262, in which case y is 302
		// minus the label height (height 100 gives 202); x is clamped to ±450.
		float y = descLabel.height + (pos.y + 40) > 262 ? 302 - descLabel.height : (pos.y + 40);
		transform.localPosition = new Vector3(Mathf.Clamp(pos.x, -450, 450), y);
	}
}
}
