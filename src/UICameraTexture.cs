/*
 * Streams the default webcam into a UITexture. Start creates and plays the camera texture, and
 * later enable and disable events resume or stop it; before Start the texture is null and they do
 * nothing.
 */
using UnityEngine;

namespace TalvoVia {
	public class UICameraTexture : MonoBehaviour {
		public UITexture uiTexture;

		protected WebCamTexture mWebCamTexture;

		private void OnEnable() {
			if (this.mWebCamTexture != null && !this.mWebCamTexture.isPlaying) {
				this.mWebCamTexture.Play();
			}
		}

		private void OnDisable() {
			if (this.mWebCamTexture != null && this.mWebCamTexture.isPlaying) {
				this.mWebCamTexture.Stop();
			}
		}

		private void Start() {
			this.mWebCamTexture = new WebCamTexture();
			this.mWebCamTexture.Play();
			this.uiTexture.mainTexture = this.mWebCamTexture;
		}
	}
}
