/*
 * Shows a ground-level health marker under a non-player actor. Each late frame it sets the filler
 * from the health ratio, places the marker just above the floor under the hips, lays it flat and
 * rolls the filler by the missing fraction. Actor events show or hide it and tint it by team.
 */
using ELRITRA.Extensions;
using UnityEngine;
using UnityEngine.UI;

public class ActorMarker : ActorComponent
{
    public Image healthFiller;
    public Gradient healthGradient;

    private void OnEnable()
    {

    }

    private void OnDisable()
    {

    }

    private void LateUpdate()
    {
        healthFiller.fillAmount = actor.health.currentHealth / actor.health.maxHealth;

        transform.position = actor.anim.skeleton[HumanBodyBones.Hips].position.WithY(0.01f);
        transform.rotation = Quaternion.Euler(90, 0, 0);
        // The roll grows with missing health: at fill 1 it is 0 degrees, and at fill 0.5 it is -(1
        // - 0.5) * 180 = -90 degrees.
        healthFiller.transform.localRotation = Quaternion.Euler(0, 0, -(1f - healthFiller.fillAmount) * 180);
    }

    public override void OnActorSpawned()
    {
        base.OnActorSpawned();

        if (actor.isPlayer)
            return;

        gameObject.SetActive(true);
        healthFiller.fillAmount = actor.health.currentHealth / actor.health.maxHealth;
    }

    public override void OnChangedTeam(int team)
    {
        base.OnChangedTeam(team);

        healthFiller.color = ColorSchemeManager.scheme.teamColor[team];
    }

    public override void OnKilled(DamageData damage)
    {
        base.OnKilled(damage);

        healthFiller.fillAmount = 0;
    }

    public override void OnMarkedAsPlayer(bool isPlayer)
    {
        base.OnMarkedAsPlayer(isPlayer);

        // Hidden for the player and for an actor at zero health.
        gameObject.SetActive(!isPlayer && actor.health.currentHealth > 0);
    }
}
