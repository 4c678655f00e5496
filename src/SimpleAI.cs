/*
 * A basic melee AI that drives an actor through its input fields and uses the NavMeshAgent only to
 * plan: the agent does not move the transform, and LateUpdate snaps the agent back to the body.
 * While the player lives, it chases until within engageDistance, then presses punch at random
 * after attackDelay. Once the player is dead, it slows and wanders. The agent is enabled only when
 * the actor is not the player.
 */
using System.Collections;
using UnityEngine;
using ELRITRA.Extensions;
using UnityEngine.AI;
using Unity.Cinemachine;

public class SimpleAI : ActorComponent
{
    public float engageDistance = 1.5f;
    public float attackRate = 0.1f;
    public float attackDelay = 2f;

    protected float lastAttack;
    protected Actor player => Actor.PLAYER;
    protected NavMeshAgent agent => actor.agent;

    private void Awake()
    {
        actor.anim.onAnimStateEnter += OnAnimStateEnter;

        agent.updatePosition = false;
        agent.updateRotation = false;
    }

    private void OnDestroy()
    {
        actor.anim.onAnimStateEnter -= OnAnimStateEnter;
    }

    void Update()
    {
        if(GameManager.gameState != GameState.Game)
        {
            return;
        }

        if(actor.health.currentHealth <= 0)
        {
            return;
        }
        
        agent.stoppingDistance = engageDistance;
        // Agent velocity divided by moveSpeed becomes the stick input, so a velocity equal to
        // moveSpeed gives an input of length 1.
        actor.input.moveInput = agent.velocity / actor.motor.moveSpeed;

        if(player.health.currentHealth <= 0)
        {
            agent.speed = 1.65f;

            // After attackDelay, a per-frame chance of attackRate times 0.1 picks a new point 10
            // units from the player; with the default 0.1 that is 1 percent per frame.
            if(Time.time - attackDelay > lastAttack && Random.value < attackRate * 0.1f)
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
            if(agent.hasPath)
            {
                agent.ResetPath();
            }

            // With the default rate of 0.1, each in-range frame past the delay has a 10 percent
            // chance to attack, and entering an attack-tagged state resets the delay.
            if(Time.time - attackDelay > lastAttack && Random.value < attackRate)
            {
                StartCoroutine(Attack());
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

    private void LateUpdate()
    {
        if(!agent.enabled)
        {
            return;
        }

        // Keeps the agent's simulated position on the body that the motor moved.
        agent.nextPosition = transform.position;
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
    }

    public override void OnMarkedAsPlayer(bool isPlayer)
    {
        base.OnMarkedAsPlayer(isPlayer);

        agent.enabled = !actor.isPlayer;
    }

    IEnumerator Attack()
    {
        actor.input.punchClick = true;
        yield return null;
        actor.input.punchClick = false;
    }

    void OnAnimStateEnter(AnimatorStateInfo stateInfo)
    {
        if(stateInfo.IsTag("attack"))
        {
            lastAttack = Time.time;
        }

        if(stateInfo.IsTag("main"))
        {
        }
    }

    public void ResetBrain()
    {
    }
}
