/*
 * Shows one player's ranking entry: profile, rank number or top-three emblem, and score. Three
 * public Init overloads take a ranking record, a PM_Player or a Player. Each stores the uid, marks
 * the local player's entry through the level-label color and the select sprite, and ends in the
 * private Init that draws rank and score. Only the overloads with a throneIndex can enable replay:
 * OnClick_Replay does nothing while the index is negative, otherwise it requests a throne replay
 * and, on success, closes the menu, leaves town and starts a GameOfThrone battle.
 */
using UnityEngine;

using TalvoVia;
using TalvoVia.C2S;

namespace TalvoVia
{
public class UIRankingProfile : MonoBehaviour
{
    public UIPlayerProfile playerProfile;

    public UISprite rankSprite;
    public UISprite topRankSprite;
    public GameObject[] topRankFx;
    public UILabel rankLabel;
    public UILabel rankOffsetLabel;

    public UISprite pointSprite;
    public UILabel pointLabel;

    public UISprite backgroundSprite;
    public UISprite selectSprite;

    public eRankingCategory category { get; set; }
    public PM_RankPlayer rankPlayer { get; set; }

    private string mPlayerId;
    /// <summary>
    /// -1 means no throne replay. The ranking-record Init never resets it, so a reused view keeps
    /// whatever index an earlier call set.
    /// </summary>
    private int mThroneIndex = -1;

    public void Init(eRankingCategory category, PM_RankPlayer _PM_RankPlayer, bool isWhite = true)
    {
        this.category = category;
        rankPlayer = _PM_RankPlayer;

        mPlayerId = rankPlayer.uid;

        playerProfile.Init(_PM_RankPlayer, isWhite);

        bool isOur = (_PM_RankPlayer.uid == Avatar.Instance.uid);
        // The local player's level label gets one color and every other player's gets another.
        playerProfile.levelLabel.color = isOur ? NGUIText.ParseColor("005ddc") : NGUIText.ParseColor("ff5050");

        if (selectSprite)
            selectSprite.gameObject.SetActive(isOur);

        // RaidPlayer and RaidGuild rankings show honor points, the other categories arena points.
        if (category == eRankingCategory.RaidPlayer || category == eRankingCategory.RaidGuild)
        {
            pointSprite.spriteName = "icon_honor";
        }
        else
        {
            pointSprite.spriteName = "icon_arenapoint";
        }

        Init(_PM_RankPlayer.rank, _PM_RankPlayer.score);
    }

    public void Init(PM_Player _PM_Player, int rank, long score, int throneIndex = -1)
    {
        mPlayerId = _PM_Player.uid;
        mThroneIndex = throneIndex;

        playerProfile.Init(_PM_Player);
        bool isOur = (_PM_Player.uid == Avatar.Instance.uid);
        playerProfile.levelLabel.color = isOur ? NGUIText.ParseColor("005ddc") : NGUIText.ParseColor("ff5050");

        if (selectSprite)
            selectSprite.gameObject.SetActive(isOur);

        Init(rank, score);
    }

    public void Init(Player player, int rank, long score, int throneIndex = -1)
    {
        mPlayerId = player.uid;
        mThroneIndex = throneIndex;

        playerProfile.Init(player);
        bool isOur = (player.uid == Avatar.Instance.uid);
        playerProfile.levelLabel.color = isOur ? NGUIText.ParseColor("005ddc") : NGUIText.ParseColor("ff5050");

        if (selectSprite)
            selectSprite.gameObject.SetActive(isOur);

        Init(rank, score);
    }

    private void Init(int rank, long score)
    {
        // Negative ranks mean unranked; other ranks are zero-based and shown plus one, so rank 0
        // displays as rank 1.
        if (rank < 0)
        {
            rankLabel.text = Localization.GetText("UI_NOT_RANKING");

            if (rankOffsetLabel != null)
            {
                rankOffsetLabel.text = "-";
            } 
        }
        else
        {
            rankLabel.text = Localization.GetTextFormat("UI_RANK_NUM", rank + 1);

            if(rankOffsetLabel != null)
            {
                rankOffsetLabel.text = string.Empty;
            }
        }

        // Score gets group separators from the current culture, e.g. 1234567 shows as 1,234,567
        // where the separator is a comma; 0 prints as 0.
        pointLabel.text = score.ToString("#,##0");

        // The plain rank sprite is restored first because the same view can be reinitialised with
        // a different rank.
        topRankSprite.cachedGameObject.SetActive(false);
        rankSprite.cachedGameObject.SetActive(true);

        // Ranks 0 to 2 replace the label with emblem sprites 1 to 3 (rank 1 uses icon_rankemblem2)
        // and enable only the effect whose index equals the rank.
        if (rank >= 0 && rank < 3)
        {
            topRankSprite.spriteName = "icon_rankemblem" + (rank + 1);
            rankLabel.text = string.Empty;

            rankSprite.cachedGameObject.SetActive(false);
            topRankSprite.cachedGameObject.SetActive(true);

            topRankSprite.MakePixelPerfect();

            for (int i = 0; i < topRankFx.Length; i++)
            {
                topRankFx[i].SetActive(false);
            }

            for (int i = 0; i < topRankFx.Length; i++)
            {
                topRankFx[i].SetActive(rank == i);
            }
        }
        else
        {
            rankSprite.spriteName = "icon_ranking2";
        }

         rankSprite.MakePixelPerfect();
    }

    private void GameOfThroneReplay()
    {
        GameOfThroneReplayRequest request = new GameOfThroneReplayRequest();
        request.throneIndex = mThroneIndex;
        request.uid = mPlayerId;

        Singleton<Network>.Instance.SendPacketAsync<GameOfThroneReplayRequest, GameOfThroneReplayResponse>(request, (req, res) =>
        {
            // The throne replay status uses peRaidReplayResult, and the battle mode receives the
            // throneIndex taken from the request that was sent.
            if (res.result == peRaidReplayResult.OK)
            {
                TopFrameUI.current.CloseCurrentMenu();
                TownMain.Instance.Leave(()=> {
                    Singleton<GameMain>.Instance.SetMode(eGameMode.Battle, eBattleMode.GameOfThrone, req.throneIndex, res);
                });
            }
            else
            {
                SystemMessageUI.Show(Localization.GetText("UI_" + res.result));
            }
        });
    }

    public void OnClick_Replay()
    {
        // Views set up without a throne index ignore replay clicks.
        if (mThroneIndex < 0)
        {
            return;
        }

        GameOfThroneReplay();
    }
}
}
