/*
 * Draws the player's health bar and percentage, and outlines and pulses it red below the
 * low-health threshold. It also flashes a ghost bar showing the health lost in a recent burst of
 * hits. The component follows whichever actor is marked as player and moves its damage
 * subscription on each change. OnDamageReceived records the health from before a burst's first hit
 * and sums the damage. Update then runs DamageAnim, which fades the ghost bar and ends the burst
 * once damageFlashTime has passed since the last hit.
 */
using UnityEngine;
using UnityEngine.UI;

public class PlayerStatus : MonoBehaviour
{
    [Space]
    public Text healthLabel;

    public Image healthBackground;
    public Image healthFiller;
    public Outline healthFillerOutline;

    public Image healthDamage;

    public float damageFlashTime = 1f;

    public float lowHealthRate = 1f;
    public float lowHealth = .25f;

    Actor actor;

    float lastDamage;
    float recentDamage;
    float recentDamageStart;

    void OnEnable()
    {
        Actor.OnActorMarkedAsPlayer += OnActorMarkedAsPlayer;

        if (Actor.PLAYER != null)
        {
            ChangeTarget(Actor.PLAYER);
        }
    }

    void OnDisable()
    {
        Actor.OnActorMarkedAsPlayer -= OnActorMarkedAsPlayer;

        if (actor != null)
        {
            actor.health.onDamageReceived -= OnDamageReceived;
        }
        actor = null;
    }

    void OnActorMarkedAsPlayer(Actor actor, bool isPlayer)
    {
        if (isPlayer)
        {
            ChangeTarget(actor);
        }
    }

    void OnDamageReceived(DamageData damageData)
    {
        if (recentDamage == 0f)
        {
            // Example: currentHealth 70 and a hit of 30 give a start of 100; with maxHealth 200
            // the ghost bar fills to 0.5.
            recentDamageStart = actor.health.currentHealth + damageData.amount;
            healthDamage.fillAmount = recentDamageStart / actor.health.maxHealth;
        }
        // Every hit restarts the flash timer, so a continuing burst keeps the ghost bar at its
        // starting fill.
        lastDamage = Time.time;
        recentDamage += damageData.amount;
    }

    public void ChangeTarget(Actor newTarget)
    {
        if (actor != null)
        {
            actor.health.onDamageReceived -= OnDamageReceived;
        }
        actor = newTarget;

        if (actor != null)
        {
            actor.health.onDamageReceived += OnDamageReceived;
        }
    }

    void Update()
    {
        if (actor == null) { return; }

        if (recentDamage > 0f)
        {
            DamageAnim();
        }

        healthFiller.fillAmount = actor.health.currentHealth / actor.health.maxHealth;
        // The 0% format multiplies by 100, so 0.256 is shown as 26%.
        healthLabel.text = string.Format("{0:0%}", healthFiller.fillAmount);

        // lowHealth is a fraction of max health, 0.25 by default.
        healthFillerOutline.enabled = healthFiller.fillAmount < lowHealth;

        if (healthFillerOutline.enabled)
        {
            // Both lerps share one sine, so the background reddens as the outline fades; one pulse
            // lasts 2π/lowHealthRate seconds.
            healthBackground.color = Color.Lerp(
                new Color(0f, 0f, 0f, 1f),
                new Color(.5f, 0f, 0f, 1f),
                (Mathf.Sin(Time.time * lowHealthRate) * .5f + .5f)
            );
            healthFillerOutline.effectColor = Color.Lerp(
                new Color(1f, 0f, 0f, 1f),
                new Color(1f, 0f, 0f, 0f),
                (Mathf.Sin(Time.time * lowHealthRate) * .5f + .5f)
            );
        }
        else
        {
            healthBackground.color = Color.black;
        }
    }

    void DamageAnim()
    {
        float flashT = Time.time - lastDamage;
        if (flashT > damageFlashTime)
        {
            recentDamage = 0f;
            healthDamage.fillAmount = 0f;
            return;
        }

        // The square root keeps the flash bright for longer: halfway through, alpha is about 0.71.
        float f = 1 - Mathf.Clamp01(flashT / damageFlashTime);
        healthDamage.color = new Color(1f, 1f, 1f, System.MathF.Pow(f, 0.5f));
    }
}
