/*
 * Runs an Everyplay recording menu. A menu button opens a panel, and start and stop recording swap
 * which controls are visible. After a recording stops, the share, edit and save buttons appear.
 * Awake sets the starting visibility and subscribes to four static plugin events, and OnDestroy
 * removes the same four handlers. Face camera state is carried across the permission request and
 * its callback by two flags. Saving copies the recorded video from the plugin's temporary session
 * folder into persistent storage under a timestamped name.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace TalvoVia
{
	public class EveryplayUI : UI
	{
        public UIButton openMenuButton;
        public UISprite menuSprite;
        public UITable menuTable;

        public UIButton shareVideoButton;
        public UIButton editVideoButton;
        public UIButton saveVideoButton;
        public UIButton openEveryplayButton;
        public UIButton startRecordingButton;
        public UIButton stopRecordingButton;

        public UIToggle faceCamToggleButton;

        /// <summary>
        /// Last permission result reported by the plugin; decides whether a toggle click drives the
        /// session or asks for permission.
        /// </summary>
        bool faceCamPermissionGranted;
        /// <summary>
        /// Set when a toggle click requests permission, so the callback starts the session; cleared
        /// only once a session is reported running.
        /// </summary>
        bool startFaceCamWhenPermissionGranted;
        /// <summary>
        /// Cached readiness, reapplied to the start button each time the panel opens.
        /// </summary>
        bool readyForRecording;


		void Awake()
		{
			SetButtonVisible(openMenuButton, true);
            SetButtonVisible(stopRecordingButton, false);
            SetButtonVisible(startRecordingButton, true);
            SetButtonVisible(openEveryplayButton, true);
            SetButtonVisible(faceCamToggleButton, true);
            SetButtonVisible(shareVideoButton, false);
            SetButtonVisible(editVideoButton, false);
            SetButtonVisible(saveVideoButton, false);
            // Panel width before any recording; RecordingStopped widens it to 952 to fit the extra
            // buttons.
            menuSprite.width = 582;
            menuSprite.cachedGameObject.SetActive(false);
            // Initial value from the plugin; the ReadyForRecording event updates it later.
            readyForRecording = Everyplay.IsRecordingSupported();

            Everyplay.RecordingStarted += RecordingStarted;
            Everyplay.RecordingStopped += RecordingStopped;
            Everyplay.ReadyForRecording += ReadyForRecording;
            Everyplay.FaceCamRecordingPermission += FaceCamRecordingPermission;
		}

        void Start()
        {
            menuTable.repositionNow = true;
        }

		void OnDestroy()
		{
            // Static events would otherwise keep calling handlers on this destroyed component.
            Everyplay.RecordingStarted -= RecordingStarted;
            Everyplay.RecordingStopped -= RecordingStopped;
            Everyplay.ReadyForRecording -= ReadyForRecording;
            Everyplay.FaceCamRecordingPermission -= FaceCamRecordingPermission;
		}

		private void SetButtonVisible(UIWidgetContainer button, bool visible)
		{
			button.gameObject.SetActive(visible);
		}

		private void ReplaceVisibleButton(UIWidgetContainer button, UIWidgetContainer replacementButton)
		{
            button.gameObject.SetActive(false);
            replacementButton.gameObject.SetActive(true);
		}

		/// <summary>
		/// While recording, the stop button takes the menu button's place, the panel closes, and
		/// share, edit and face camera are hidden.
		/// </summary>
		private void RecordingStarted()
		{
            ReplaceVisibleButton(openMenuButton, stopRecordingButton);
            SetButtonVisible(shareVideoButton, false);
            SetButtonVisible(editVideoButton, false);
            SetButtonVisible(faceCamToggleButton, false);
            menuSprite.cachedGameObject.SetActive(false);
		}

		/// <summary>
		/// Restores the menu button and shows the post-recording buttons; the table lays out again
		/// and the background widens.
		/// </summary>
		private void RecordingStopped()
		{
            ReplaceVisibleButton(stopRecordingButton, openMenuButton);
            SetButtonVisible(shareVideoButton, true);
            SetButtonVisible(editVideoButton, true);
            SetButtonVisible(faceCamToggleButton, true);
            SetButtonVisible(saveVideoButton, true);
            menuTable.repositionNow = true;
            menuSprite.width = 952;
		}

		private void ReadyForRecording(bool enabled)
		{
            Debug.Log("ReadyForRecording : " + enabled);
            readyForRecording = enabled;
            startRecordingButton.isEnabled = enabled;
		}

		private void FaceCamRecordingPermission(bool granted)
		{
			faceCamPermissionGranted = granted;

			if(startFaceCamWhenPermissionGranted) // Start facecam session after user grants permission
			{
                // The flag stays set until a session is reported running, so a later permission
                // callback tries again.
                faceCamToggleButton.value = granted;
				Everyplay.FaceCamStartSession();

				if(Everyplay.FaceCamIsSessionRunning())
				{
					startFaceCamWhenPermissionGranted = false;
				}
			}
		}

		public void OnClick_OpenMenu()
		{
            // Flips the panel; on opening, the start button takes the cached readiness.
            menuSprite.cachedGameObject.SetActive(!menuSprite.cachedGameObject.activeSelf);

            if (menuSprite.cachedGameObject.activeSelf)
            {
                startRecordingButton.isEnabled = readyForRecording;
            }
            
		}

		public void OnClick_StartRecording()
		{
            Everyplay.StartRecording();
		}

		public void OnClick_StopRecording()
		{
            Everyplay.StopRecording();
		}

		public void OnClick_FaceCamToggle()
		{
			if(faceCamPermissionGranted)
			{
				// Flips the toggle, then starts or stops the session to match, checking the
				// running state first so it is not started or stopped twice.
				faceCamToggleButton.Set(!faceCamToggleButton.value, false);
                if (faceCamToggleButton.value)
                {
                    if (!Everyplay.FaceCamIsSessionRunning())
                    {
                        Everyplay.FaceCamStartSession();
                    }
                }
                else
                {
                    if (Everyplay.FaceCamIsSessionRunning())
                    {
                        Everyplay.FaceCamStopSession();
                    }
                }
			}
			else
			{
				// Without permission, asks for it and leaves FaceCamRecordingPermission to start
				// the session when answered.
				Everyplay.FaceCamRequestRecordingPermission();
                startFaceCamWhenPermissionGranted = true;
			}

		}

		public void OnClick_OpenEveryplay()
		{
            Everyplay.Show();
		}

		public void OnClick_EditVideo()
		{
			Everyplay.PlayLastRecording();
		}

		public void OnClick_ShareVideo()
		{
            Everyplay.ShowSharingModal();
		}

        public void OnClick_SaveRecFile()
        {
            // Timestamp to the second in yyyyMMddHHmmss form; saving twice in the same second
            // targets the same file.
            string path = System.IO.Path.Combine(Application.persistentDataPath, string.Format("Rec_E1_{0}.mp4", DateTime.Now.ToString("yyyyMMddHHmmss")));

            string tempPath = Application.temporaryCachePath + "/sessions";
            // Uses the first session folder under the temporary cache; these calls sit outside the
            // try, so a missing folder or an empty list throws here instead of showing the failure
            // message.
            string[] filePaths = System.IO.Directory.GetDirectories(tempPath);

            string src = System.IO.Path.Combine(filePaths[0], "screen-0.mp4");
            try
            {
                // Overwrites any existing file; any exception is shown with its message.
                System.IO.File.Copy(src, path, true);

                SystemMessageUI.Show("녹화 파일을 저장 했습니다.");
            }
            catch (System.Exception ex)
            {
                SystemMessageUI.Show(string.Format("녹화 파일 저장 실패 : {0}", ex.Message));
            }
        }

	}
}
