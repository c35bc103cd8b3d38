/*
 * Title-less message box that follows the same flow as PopupMessageBox. ShowEx always creates it
 * asynchronously with message, type and callback. Init unpacks them by position, and the buttons
 * close the box before reporting OK or Cancel.
 */
using System;

namespace TalvoVia
{
    public class PopupMessageBoxEx : PopupUI
    {
        public UIPanel panel;
        public UILabel messageLabel;
        public UILabel buttonLabel;
        public UIButton okButton;
        public UIButton cancelButton;
        public UITable table;
        public delegate void PopupMessageBoxCallback(eMessageBoxResult result);
        protected PopupMessageBoxEx.PopupMessageBoxCallback mCallback;

        public static void Show(string message, eMessageBoxType messageBoxType, Action callback = null)
        {
            // The wrapped Action runs only on an OK result, whatever the box type.
            if (callback != null)
            {
                ShowEx(message, messageBoxType, delegate(eMessageBoxResult result)
                {
                    if (result == eMessageBoxResult.OK)
                    {
                        callback();
                    }
                });
            }
            else
            {
                ShowEx(message, messageBoxType, null);
            }
        }

        public static void ShowEx(string message, eMessageBoxType messageBoxType, PopupMessageBoxEx.PopupMessageBoxCallback callback = null)
        {
            PopupUI.CreateAsync<PopupMessageBoxEx>(new object[]
			{
				message,
				messageBoxType,
				callback
			});
        }

        public override void Init(params object[] parms)
        {
            // The indices must match the array order built in ShowEx: message, type, callback.
            this._Init((string)parms[0], (eMessageBoxType)parms[1], (PopupMessageBoxEx.PopupMessageBoxCallback)parms[2]);
        }

        public void _Init(string message, eMessageBoxType buttonType, PopupMessageBoxEx.PopupMessageBoxCallback callback = null)
        {
            this.messageLabel.text = message;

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
                // Reports OK when the cancel button is hidden, so on an OK-only box the Action
                // from Show still runs.
                this.mCallback(this.cancelButton.gameObject.activeSelf ? eMessageBoxResult.Cancel : eMessageBoxResult.OK);
            }
        }
    }
}
