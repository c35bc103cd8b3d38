/*
 * Shows a message box with an optional title and one or two buttons, and reports the pressed
 * button through a callback. Show adapts a plain Action. ShowEx creates the popup and passes
 * title, message, type and callback as an object array, and Init unpacks that array by position
 * into _Init. Both button handlers close the box before calling back.
 */
using System;

namespace TalvoVia
{
    public class PopupMessageBox : PopupUI
    {
        public UIPanel panel;
        public UILabel titleLabel;
        public UILabel messageLabel;
        public UILabel buttonLabel;
        public UIButton okButton;
        public UIButton cancelButton;
        public UITable table;
        public delegate void PopupMessageBoxCallback(eMessageBoxResult result);
        /// <summary>
        /// Set in _Init; when null, the buttons only close the box.
        /// </summary>
        protected PopupMessageBox.PopupMessageBoxCallback mCallback;

        public static void Show(string title, string message, eMessageBoxType messageBoxType, Action callback = null)
        {
            if (callback != null)
            {
                // With OK_CANCEL the Action runs only on OK; with any other type it runs on
                // whichever result arrives.
                if (messageBoxType == eMessageBoxType.OK_CANCEL)
                {
                    ShowEx(title, message, messageBoxType, delegate(eMessageBoxResult result)
                    {
                        if (result == eMessageBoxResult.OK)
                        {
                            callback();
                        }
                    });
                }
                else
                {
                    ShowEx(title, message, messageBoxType, delegate(eMessageBoxResult result)
                    {
                        callback();
                    });
                }
            }
            else
            {
                ShowEx(title, message, messageBoxType, null);
            }
        }

        public static void ShowEx(string title, string message, eMessageBoxType messageBoxType, PopupMessageBox.PopupMessageBoxCallback callback = null)
        {
            // Once asset bundles are ready the popup loads asynchronously; before that it is built
            // from the prefab path.
            if (AssetBundleManager.IsInit)
            {
                PopupUI.CreateAsync<PopupMessageBox>(new object[]
				{
					title,
					message,
					messageBoxType,
					callback
				});
            }
            else
            {
                PopupUI.Create<PopupMessageBox>("Prefabs/UI/PopupMessageBox", new object[]
				{
					title,
					message,
					messageBoxType,
					callback
				});
            }
        }

        public override void Init(params object[] parms)
        {
            // The indices must match the array order built in ShowEx: title, message, type,
            // callback.
            this._Init((string)parms[0], (string)parms[1], (eMessageBoxType)parms[2], (PopupMessageBox.PopupMessageBoxCallback)parms[3]);
        }

        public void _Init(string title, string message, eMessageBoxType buttonType, PopupMessageBox.PopupMessageBoxCallback callback = null)
        {
            if (string.IsNullOrEmpty(title))
            {
                // A null or empty title hides the title label instead of showing blank text.
                this.titleLabel.gameObject.SetActive(false);
            }
            else
            {
                this.titleLabel.text = title;
            }
            this.messageLabel.text = message;

            // Only OK and OK_CANCEL set the cancel button; any other type leaves its state
            // unchanged.
            switch (buttonType)
            {
                case eMessageBoxType.OK:
                    this.cancelButton.gameObject.SetActive(false);
                    break;

                case eMessageBoxType.OK_CANCEL:
                    this.cancelButton.gameObject.SetActive(true);
                    break;
            }

            this.mCallback = callback;
            this.table.Reposition();
        }

        public void OnClick_OK()
        {
            Close();

            if (this.mCallback != null)
            {
                this.mCallback(eMessageBoxResult.OK);
            }
        }

        public void OnClick_Cancel()
        {
            Close();

            if (this.mCallback != null)
            {
                // If this fires while the cancel button is hidden, it reports OK, so on an OK-only
                // box it counts as confirmation.
                this.mCallback(this.cancelButton.gameObject.activeSelf ? eMessageBoxResult.Cancel : eMessageBoxResult.OK);
            }
        }
    }
}
