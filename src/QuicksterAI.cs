/*
 * A SimpleAI variant with its own update loop: it chases the player, wanders when the player is
 * dead, and in range attacks only while a burst is active. A burst begins once damage taken
 * reaches hitsBeforeBurst and ends after as many of its own landed hits, since each damage adds
 * one to hitsReceived and each landed hit takes one away. Attacks alternate between punch and kick
 * through a weight that drifts toward balance.
 */
using System.Collections;
using ELRITRA;
using ELRITRA.Extensions;
using UnityEngine;
using UnityEngine.AI;

public class QuicksterAI : SimpleAI
{
    public float blockRate = 0.25f;
    public int hitsBeforeBurst = 5;

    public float hitVariationChangeRate = 0.1f;

    float lastDamageTime;
    int hitsReceived;
    bool burstActivated;
    float hitVariationWeight;


    private void Awake()
    {
        actor.anim.onAnimStateEnter += OnAnimStateEnter;
        actor.fighter.onHitLanded += OnHitLanded;

        agent.updatePosition = false;
        agent.updateRotation = false;
    }

    private void OnDestroy()
    {
        actor.anim.onAnimStateEnter -= OnAnimStateEnter;
        actor.fighter.onHitLanded -= OnHitLanded;
    }

    void Update()
    {
        if (GameManager.gameState != GameState.Game)
        {
            return;
        }

        if (actor.health.currentHealth <= 0)
        {
            return;
        }

        agent.stoppingDistance = engageDistance;
        // Scaled by moveSpeed so that the motor, not the agent, moves the body; the agent's own
        // position and rotation updates are switched off.
        actor.input.moveInput = agent.velocity / actor.motor.moveSpeed;

        if (player.health.currentHealth <= 0)
        {
            agent.speed = 1.65f;

            // With the player dead, after each attackDelay it picks a point 10 units away in a
            // random flat direction, at a per-frame chance of attackRate times 0.1.
            if (Time.time - attackDelay > lastAttack && Random.value < attackRate * 0.1f)
            {
                agent.ResetPath();
                agent.SetDestination(player.transform.position + Random.onUnitSphere.WithY(0).normalized * 10);
                lastAttack = Time.time;
            }
            return;
        }
        else
        {
            agent.speed = 4.25f;
        }

        Vector3 charPos = player.transform.position - transform.position;
        float dist = charPos.magnitude;
        charPos = charPos.normalized;

        if (dist < engageDistance)
        {
            if (agent.hasPath)
            {
                agent.ResetPath();
            }

            if(burstActivated)
            {
                if (Time.time > attackDelay + lastAttack && Random.value < attackRate)
                {
                    StartCoroutine(Attack());
                }
            }
            else if(hitsReceived >= hitsBeforeBurst)
            {
                // With the default of 5, the fifth damage taken arms the burst, and attacks start
                // from the next in-range frame.
                burstActivated = true;
            }
        }
        else
        {
            // move towards enemy
            if (agent.enabled)
            {
                agent.SetDestination(player.transform.position);

            }
        }
    }

    public override void OnRagdollToggle(bool enabled)
    {
        base.OnRagdollToggle(enabled);

        agent.enabled = !actor.isPlayer;
    }

    public override void OnKilled(DamageData damage)
    {
        base.OnKilled(damage);

        agent.enabled = false;
        agent.updatePosition = false;
    }

    public override void OnActorSpawned()
    {
        base.OnActorSpawned();

        agent.enabled = !actor.isPlayer;

        // Respawn clears the hit count and ends any burst.
        hitsReceived = 0;
        burstActivated = false;
    }

    public override void OnMarkedAsPlayer(bool isPlayer)
    {
        base.OnMarkedAsPlayer(isPlayer);

        agent.enabled = !actor.isPlayer;
    }

    IEnumerator Attack()
    {
        // A punch happens with chance one minus the weight and raises the weight by
        // hitVariationChangeRate, while a kick lowers it, so the weight settles near 0.5; starting
        // from 0, the first attack is almost surely a punch.
        hitVariationWeight = Mathf.Clamp01(hitVariationWeight);

        if (Random.value > hitVariationWeight)
        {
            hitVariationWeight += hitVariationChangeRate;
            // Holds the click for one frame only, so input reads a single press.
            actor.input.punchClick = true;
            yield return null;
            actor.input.punchClick = false;
        }
        else
        {
            hitVariationWeight -= hitVariationChangeRate;
            actor.input.kickClick = true;
            yield return null;
            actor.input.kickClick = false;
        }
    }

    IEnumerator Block()
    {
        actor.input.blockClick = true;
        yield return null;
        actor.input.blockClick = false;
    }

    void OnAnimStateEnter(AnimatorStateInfo stateInfo)
    {
        if (stateInfo.IsTag("attack"))
        {
            // Any state tagged attack restarts the attack delay, whatever triggered it.
            lastAttack = Time.time;
        }

        if (stateInfo.IsTag("main"))
        {
        }
    }

    void OnHitLanded(Actor victim)
    {
        // The count is floored at zero, and the burst ends on the landed hit that brings it to
        // zero.
        if(hitsReceived > 0)
        {
            hitsReceived--;

            if(hitsReceived <= 0)
            {
                burstActivated = false;
            }
        }
    }

    public override void OnDamaged(DamageData damage)
    {
        base.OnDamaged(damage);

        lastDamageTime = Time.time;
        hitsReceived++;
    }

    GUIStyle infoStyle;

    void OnGUI()
    {
        if (infoStyle == null)
        {
            infoStyle = DebugManager.GetGUIStyle("CenteredLabel");
        }

        infoStyle.normal.background = DebugManager.GetColorTexture(Color.black);
        infoStyle.normal.textColor = Color.green;

        Vector3 point = Camera.main.WorldToScreenPoint(actor.viewTarget.position + Vector3.up * 1.5f);
        // Screen coordinates count from the bottom and GUI coordinates from the top, so y is
        // flipped.
        point.y = Screen.height - point.y;        
        
        GUIContent content = new GUIContent(string.Format("hitsReceived:{0}\n",hitsReceived) + string.Format("burstActivated:{0}",burstActivated));
        infoStyle.CalcSize(content);
    }
}
