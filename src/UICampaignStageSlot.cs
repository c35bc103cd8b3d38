/*
 * Declares an empty slot component with no fields or behaviour.
 */
using UnityEngine;

namespace TalvoVia {
	public class UICampaignStageSlot : MonoBehaviour {
	}
}
