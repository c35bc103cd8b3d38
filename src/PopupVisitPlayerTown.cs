/*
 * Looks up another player's town by nickname and switches the game into visiting it.
 */
using UnityEngine;

namespace TalvoVia
{
    public class PopupVisitPlayerTown : PopupUI
    {
        public UIInput nameInput;
        public UILabel statusLabel;

        public PopupVisitPlayerTown()
        {
        }

        public void OnClick_Confirm()
        {
            // Names shorter than two characters get the not-exists message locally, and no request
            // is sent.
            if (nameInput.value.Length < 2)
            {
                statusLabel.text = Localization.GetText("UI_OPPONENT_NOT_EXISTS");
                return;
            }

            C2S.OtherTownRequest request = new C2S.OtherTownRequest();
            request.nickname = nameInput.value;
                Singleton<Network>.Instance.SendPacketAsync<C2S.OtherTownRequest, C2S.OtherTownResponse>(request, delegate (C2S.OtherTownRequest r, C2S.OtherTownResponse response)
            {
                if (response.result == C2S.peOtherTownResult.OK)
                {
                    // A successful response with no buildings leaves the popup as it is. Otherwise
                    // the current town is left and, once that finishes, the game mode switches to
                    // the other town with the response data.
                    if (response.buildings != null && response.buildings.Count > 0)
                    {
                        TownMain.Instance.Leave(() =>
                        {
                            Singleton<GameMain>.Instance.SetMode(eGameMode.Town, eTownMode.OtherTown, response.player,
                                                                 response.player.trophy, response.buildings, response.heroes, response.formation, response.hallIds);
                        });
                    }
                }
                else
                {
                    // The message key is "UI_" followed by the result's enum name.
                    statusLabel.text = Localization.GetText("UI_" + response.result);
                }
            }, PacketSendType.Default);
        }
    }
}
