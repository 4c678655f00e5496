/*
 * Shows one actor's name, score and health on a card coloured by its team, with a crown while that
 * team holds first place. AssignTarget fills the labels and colours and activates the card. After
 * that, global actor and game-mode events refresh only the parts that concern this card's target,
 * and LateUpdate keeps health, opacity and the score and crown animations current. A card whose
 * target is cleared deactivates itself on its next LateUpdate, so owners release it by passing
 * null.
 */
using ELRITRA;
using UnityEngine;
using UnityEngine.UI;

public class SlapFestPlayerCard : MonoBehaviour
{
    Actor target;

    public CanvasGroup canvasGroup;

    public Text playerNameLabel;
    public Text playerScoreLabel;

    public Image healthFiller;
    public Image healthBackground;
    public Image healthOutline;

    public Image crown;

    public float animationSpeed = 8f;
    public float blinkSpeed = 4f;

    void Awake()
    {
        // Events stay subscribed for the card's whole lifetime, and each handler filters by
        // target.
        Actor.OnActorTeamChanged += OnActorTeamChanged;
        Actor.OnActorNameChanged += OnActorNameChanged;

        GameModeBase.OnScoreAdded += OnScoreAdded;
        GameModeBase.OnTeamPlacementChanged += OnTeamPlaceChanged;

        crown.enabled = false;
    }

    void OnDestroy()
    {
        Actor.OnActorTeamChanged -= OnActorTeamChanged;
        Actor.OnActorNameChanged -= OnActorNameChanged;

        GameModeBase.OnScoreAdded -= OnScoreAdded;
        GameModeBase.OnTeamPlacementChanged -= OnTeamPlaceChanged;
    }

    void LateUpdate()
    {
        if (target == null)
        {
            gameObject.SetActive(false);
            return;
        }

        healthFiller.fillAmount = target.health.currentHealth / target.health.maxHealth;
        // A dead target stays listed but drops to quarter opacity.
        canvasGroup.alpha = target.health.currentHealth > 0f ? 1f : .25f;
        // Eases the score label back to normal size after OnScoreAdded enlarges it to 1.2.
        playerScoreLabel.rectTransform.localScale = Vector3.Lerp(
            playerScoreLabel.rectTransform.localScale,
            Vector3.one,
            Time.deltaTime * blinkSpeed
        );

        if (crown.enabled)
        {
            // The goal scale oscillates between 0.8 and 1.0, so a crown enabled at zero scale
            // grows in and then pulses.
            crown.rectTransform.localScale = Vector3.Lerp(
                crown.rectTransform.localScale,
                Vector3.one * (Mathf.Sin(Time.time * 10f) * .1f + .9f),
                Time.deltaTime * animationSpeed
            );
        }
    }

    public void AssignTarget(Actor actor)
    {
        // Null only clears the target; the old labels stay until the card is reused.
        target = actor;
        if (target != null)
        {
            playerNameLabel.text = actor.name;
            UpdateScoreLabel();
            UpdateColors();
            gameObject.SetActive(true);
        }
    }

    void UpdateNameLabel()
    {
        if (target)
        {
            playerNameLabel.text = target.name;
            return;
        }

        playerNameLabel.text = "";
    }

    void UpdateScoreLabel()
    {
        // An actor with no score entry yet shows 0 pts instead of failing the lookup.
        if (!SlapFestGM.actorScore.ContainsKey(target))
        {
            playerScoreLabel.text = "0 pts";
            return;
        }

        playerScoreLabel.text = string.Format("{0:N0} pts", SlapFestGM.actorScore[target].totalScore);
    }

    void UpdateColors()
    {
        // target.team must be a valid index into the scheme's teamColor.
        crown.color = ColorSchemeManager.scheme.teamColor[target.team];

        healthFiller.color = ColorSchemeManager.scheme.teamColor[target.team];
        // Colour multiplication works per channel: the background keeps the team hue at 12.5%
        // alpha, and the outline is a quarter as bright at full alpha.
        healthBackground.color = ColorSchemeManager.scheme.teamColor[target.team] * new Color(1f, 1f, 1f, .125f);
        healthOutline.color = ColorSchemeManager.scheme.teamColor[target.team] * new Color(.25f, .25f, .25f, 1f);
    }

    void OnActorTeamChanged(Actor actor, int team)
    {
        if (target == actor)
        {
            UpdateColors();
        }
    }

    void OnActorNameChanged(Actor actor, string name)
    {
        if (target == actor)
        {
            UpdateNameLabel();
        }
    }

    void OnScoreAdded(Actor actor, string action, int score)
    {
        if (actor != target) { return; }

        playerScoreLabel.rectTransform.localScale = Vector3.one * 1.2f;
        UpdateScoreLabel();
    }

    void OnTeamPlaceChanged(GameModeBase.Team team, int oldPlace, int newPlace)
    {
        if (target == null || team.id != target.team)
        {
            return;
        }

        // Scale resets to zero only when the crown toggles, so repeated first-place events do not
        // restart its grow-in.
        bool enableCrown = newPlace == 1;
        if (crown.enabled != enableCrown)
        {
            crown.enabled = enableCrown;
            crown.rectTransform.localScale = Vector3.zero;
        }
    }
}
