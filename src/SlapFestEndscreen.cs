/*
 * Builds the end-of-round results table from SlapFestGM's sorted teams and animates it in. Show
 * adds one pooled team card per team with its placement label and score, and one pooled player
 * card per actor score under that team's player root. It then sets the victory or defeat title and
 * starts ShowAnimation. The animation waits three unscaled seconds, reveals the table, slides the
 * title up to titleTopHeight, and then shows the replay and quit buttons, while LateUpdate grows
 * the table's height to 256. Hide also runs on every active scene change; it returns all cards to
 * the pooler and stops the animation.
 */
using System.Collections;
using System.Collections.Generic;
using ELRITRA;
using ELRITRA.Extensions;
using ELRITRA.PoolingSystem;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;


public class SlapFestEndscreen : MonoBehaviour
{
    public static SlapFestEndscreen instance;

    Canvas canvas;
    RectTransform rectTransform => transform as RectTransform;

    public GameObject teamPrefab;
    public GameObject cardPrefab;
    public RectTransform tableRoot;

    public float titleTopHeight = 320f;

    public Text titleLabel;

    public Button replayButton;
    public Button quitButton;

    /// <summary>
    /// Indexed by placement minus one; the fourth entry covers every placement past third.
    /// </summary>
    public string[] placementLabel = new string[] { "Первый", "Второй", "Третий", "" };
    public float animSpeed = 16f;


    List<GameObject> teamCards = new List<GameObject>();
    List<GameObject> playerCards = new List<GameObject>();

    void Awake()
    {
        canvas = GetComponent<Canvas>();
        instance = this;
        // Hide goes through the static field, so instance must be set before this call.
        Hide();
        SceneManager.activeSceneChanged += OnActiveSceneChanged;
    }

    void OnDestroy()
    {
        SceneManager.activeSceneChanged -= OnActiveSceneChanged;
    }

    void OnActiveSceneChanged(Scene oldScene, Scene newScene)
    {
        Hide();
    }

    void LateUpdate()
    {
        // Runs only once the animation has activated the table. At the default speed of 4096 units
        // per second, growing from -1200 to 256 takes about 0.36 s, unscaled by time scale.
        if (tableRoot.gameObject.activeSelf)
        {
            tableRoot.sizeDelta = Vector2.MoveTowards(
                tableRoot.sizeDelta,
                tableRoot.sizeDelta.WithY(256f),
                Time.unscaledDeltaTime * animSpeed * 256f
            );
        }
    }

    public static void Show()
    {
        instance.ShowInternal();
    }

    void ShowInternal()
    {
        foreach (GameModeBase.Team team in SlapFestGM.sortedTeams)
        {
            GameObject teamCardGo = CreateTeamCard();

            // Placement 1 gives index 0; placements of 0 or less also clamp to 0, and 5 clamps to
            // 3.
            string placement = placementLabel[Mathf.Clamp(team.placement - 1, 0, 3)];

            EndscreenTeamCard teamCard = teamCardGo.GetComponent<EndscreenTeamCard>();
            teamCard.UpdateInfo(placement, team.GetTeamScore());

            RectTransform teamRoot = teamCard.playerRoot;

            foreach (var pair in team.actorScore)
            {
                GameObject playerCardGo = CreatePlayerCard(teamRoot);
                EndscreenPlayerCard playerCard = playerCardGo.GetComponent<EndscreenPlayerCard>();
                playerCard.UpdateInfo(pair.Key, pair.Value.totalScore);
            }
        }

        // The first sorted team is the winner; team id 0 is treated as the local side, so victory
        // shows only when it leads, and a round where nobody scored is lost.
        titleLabel.color = SlapFestGM.sortedTeams.Length > 0 && SlapFestGM.sortedTeams[0].id == 0 ? ColorSchemeManager.scheme.ally : ColorSchemeManager.scheme.enemy;
        titleLabel.text = SlapFestGM.sortedTeams.Length > 0 && SlapFestGM.sortedTeams[0].id == 0 ? "Победа" : "Поражение";

        StartCoroutine(ShowAnimation());
    }

    IEnumerator ShowAnimation()
    {
        canvas.enabled = true;
        // Starts the table collapsed far below its final height so that LateUpdate can grow it
        // once it is active.
        tableRoot.sizeDelta = tableRoot.sizeDelta.WithY(-1200f);
        titleLabel.rectTransform.anchoredPosition = Vector3.zero;

        yield return CoroutineExtensions.GetUnscaledYield(3f);

        tableRoot.gameObject.SetActive(true);

        // At animSpeed 16 the title moves 2048 units per second, reaching 320 from 0 in about 0.16
        // s.
        while (titleLabel.rectTransform.anchoredPosition.y < titleTopHeight)
        {
            titleLabel.rectTransform.anchoredPosition = Vector2.MoveTowards(
                titleLabel.rectTransform.anchoredPosition,
                titleLabel.rectTransform.anchoredPosition.WithY(titleTopHeight),
                Time.unscaledDeltaTime * animSpeed * 128f
            );

            yield return null;
        }

        replayButton.gameObject.SetActive(true);
        yield return CoroutineExtensions.GetUnscaledYield(.1f);
        quitButton.gameObject.SetActive(true);
    }

    public static void Hide()
    {
        instance.HideInternal();
    }

    void HideInternal()
    {
        // Cards are returned before the canvas hides, so the next Show starts from an empty table.
        ClearTable();

        replayButton.gameObject.SetActive(false);
        quitButton.gameObject.SetActive(false);

        tableRoot.gameObject.SetActive(false);

        canvas.enabled = false;
        // Stopping coroutines keeps a pending ShowAnimation from re-enabling the canvas or the
        // buttons after the hide.
        StopAllCoroutines();
        return;
    }

    void ClearTable()
    {
        // Player cards, which sit under the team cards' player roots, are returned first.
        for (int i = 0; i < playerCards.Count; i++)
        {
            ObjectPooler.ReturnToPool(playerCards[i]);
        }
        playerCards.Clear();

        for (int i = 0; i < teamCards.Count; i++)
        {
            ObjectPooler.ReturnToPool(teamCards[i]);
        }
        teamCards.Clear();
    }

    GameObject CreateTeamCard()
    {
        GameObject go = ObjectPooler.GetFromPool(teamPrefab, tableRoot.position, tableRoot.rotation, tableRoot);
        teamCards.Add(go);
        return go;
    }

    GameObject CreatePlayerCard(Transform teamRoot)
    {
        GameObject go = ObjectPooler.GetFromPool(cardPrefab, teamRoot.position, teamRoot.rotation, teamRoot);
        playerCards.Add(go);
        return go;
    }

    public void Replay()
    {
        MusicManager.StopMusic();
        ClearTable();
        // Reloads the current scene by build index; the resulting scene change also hides this
        // screen.
        SceneChanger.Change(SceneManager.GetActiveScene().buildIndex);
    }

    public void ExitToMenu()
    {
        ClearTable();
        SceneChanger.Change(2);
        GameplayScreen.Hide();
    }
}
