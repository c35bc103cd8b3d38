// Stand-in for DarkTonic's MasterAudio: PlaySound plays nothing and hands back a result with the variation that would play.
using UnityEngine;

namespace DarkTonic.MasterAudio
{
	public class MasterAudio
	{
		public static PlaySoundResult PlaySound (string sType, float volumePercentage = 1f, float? pitch = null, float delaySoundTime = 0f,
			string variationName = null, bool isChaining = false, bool isSingleSubscribedPlay = false)
		{
			return new PlaySoundResult { ActingVariation = new SoundGroupVariation () };
		}
	}

	public class PlaySoundResult
	{
		public SoundGroupVariation ActingVariation;
	}

	public class SoundGroupVariation
	{
		public Transform ObjectToTriggerFrom;

		public void FadeOutNow ()
		{
			// nothing is sounding, so there is nothing to fade
		}
	}
}
