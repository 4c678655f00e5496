/*
 * Root of a pooled character. It lazily caches its sibling components and hands itself to every
 * child ActorComponent at Awake. It then relays health, ragdoll, pooling, team, name and player
 * changes first to those components and then to static events. A single static field tracks the
 * current player, and a culling group keeps isVisible in step with the main camera.
 */
using System;
using UnityEngine;
using UnityEngine.AI;

public class Actor : MonoBehaviour, ELRITRA.PoolingSystem.IPoolable
{
    /// <summary>
    /// MarkAsPlayer is the only code here that assigns this, so at most one actor is the player.
    /// </summary>
    public static Actor PLAYER;
    
    #region cachedComponents
    /// <summary>
    /// Each accessor here calls GetComponent on first use and reuses the stored result afterwards.
    /// </summary>
    public ActorMotor motor => m_motor ?? (m_motor = GetComponent<ActorMotor>());
    public ActorFighter fighter => m_fighter ?? (m_fighter = GetComponent<ActorFighter>());
    public ActorAnimator anim => m_anim ?? (m_anim = GetComponent<ActorAnimator>());
    public ActorHealth health => m_health ?? (m_health = GetComponent<ActorHealth>());
    public ActorRagdoll ragdoll => m_ragdoll ?? (m_ragdoll = GetComponent<ActorRagdoll>());
    public ActorInput input => m_input ?? (m_input = GetComponent<ActorInput>());
    public ActorClothes clothes => m_clothes ?? (m_clothes = GetComponent<ActorClothes>());
    public SimpleAI brain => m_brain ?? (m_brain = GetComponent<SimpleAI>());
    public NavMeshAgent agent => m_agent ?? (m_agent = GetComponent<NavMeshAgent>());
    public AbilityExecutor abilities => m_abilities ?? (m_abilities = GetComponent<AbilityExecutor>());

    public ActorStats stats => m_stats ?? (m_stats = GetComponent<ActorStats>());

    private ActorMotor m_motor;
    private ActorFighter m_fighter;
    private ActorAnimator m_anim;
    private ActorHealth m_health;
    private ActorRagdoll m_ragdoll;
    private ActorInput m_input;
    private ActorClothes m_clothes;
    private SimpleAI m_brain;
    private NavMeshAgent m_agent;
    private AbilityExecutor m_abilities;
    private ActorStats m_stats;

    #endregion

    #region events
    public static event Action<Actor> OnActorSpawned;
    public static event Action<Actor> OnActorPooled;
    public static event Action<Actor, bool> OnActorMarkedAsPlayer;
    public static event Action<Actor, bool> OnActorRagdollToggle;
    public static event Action<Actor, DamageData> OnActorDamage;
    public static event Action<Actor, DamageData> OnActorKilled;
    public static event Action<Actor, int> OnActorTeamChanged;
    public static event Action<Actor, string> OnActorNameChanged;
    #endregion

    public int team { get; private set; }

    /// <summary>
    /// Visibility follows the hips bone, so this needs a humanoid Animator on the ActorAnimator.
    /// </summary>
    public Transform viewTarget => m_viewTarget ?? (m_viewTarget = anim.animator.GetBoneTransform(HumanBodyBones.Hips));
    Transform m_viewTarget;
    /// <summary>
    /// Collected once on first use, so components added afterwards are never notified.
    /// </summary>
    ActorComponent[] actorComponents => m_actorComponents ?? (m_actorComponents = GetComponentsInChildren<ActorComponent>());
    ActorComponent[] m_actorComponents;

    public ActorAttributes attributes;

    public bool isPlayer;

    CullingGroup cullingGroup;
    public bool isVisible;
    BoundingSphere visibilitySphere;
    BoundingSphere[] visibilitySpheres;

    void Awake()
    {
        // An actor with no attributes asset gets a fresh default instance, so attributes is set
        // after Awake.
        if (attributes == null)
        {
            attributes = ScriptableObject.CreateInstance<ActorAttributes>();
        }

        // Components receive this actor before any event is wired, so their actor property needs
        // no parent lookup.
        for (int i = 0; i < actorComponents.Length; i++)
        {
            actorComponents[i].Initialize(this);
        }

        health.onDamageReceived += OnDamageReceived;
        health.onKilled += OnKilled;
        ragdoll.onRagdollToggled += OnRagdollToggled;

        // The group tests one sphere of radius 1 against the main camera, and its callback updates
        // isVisible.
        cullingGroup = new CullingGroup();
        cullingGroup.targetCamera = Camera.main;
        visibilitySphere = new BoundingSphere(Vector3.zero, 1f);
        // The group keeps this array, which is why LateUpdate writes the moved sphere back into
        // element 0.
        visibilitySpheres = new BoundingSphere[] { visibilitySphere };
        cullingGroup.SetBoundingSpheres(visibilitySpheres);
        cullingGroup.SetBoundingSphereCount(1);
        cullingGroup.onStateChanged += OnCullingStateChange;
    }

    private void OnCullingStateChange(CullingGroupEvent cullEvent)
    {
        isVisible = cullEvent.isVisible;
    }

    void OnDestroy()
    {
        health.onDamageReceived -= OnDamageReceived;
        health.onKilled -= OnKilled;
        ragdoll.onRagdollToggled -= OnRagdollToggled;

        // Clears the static player so it does not keep pointing at this destroyed actor.
        if (isPlayer)
        {
            MarkAsPlayer(null);
        }

        // Culling groups must be disposed explicitly; this releases it along with the actor.
        cullingGroup.onStateChanged -= OnCullingStateChange;
        cullingGroup.Dispose();
    }

    private void LateUpdate()
    {
        // BoundingSphere is a struct, so changing the field does not reach the group until it is
        // copied into the array.
        visibilitySphere.position = viewTarget.position;
        visibilitySpheres[0] = visibilitySphere;
    }

    /// <summary>
    /// Damage, death and ragdoll changes reach every component first, then the static listeners.
    /// </summary>
    void OnDamageReceived(DamageData damage)
    {
        for (int i = 0; i < actorComponents.Length; i ++)
        {
            actorComponents[i].OnDamaged(damage);
        }
        OnActorDamage?.Invoke(this, damage);
    }

    void OnKilled(DamageData damage)
    {
        for (int i = 0; i < actorComponents.Length; i++)
        {
            actorComponents[i].OnKilled(damage);
        }
        OnActorKilled?.Invoke(this, damage);
    }

    void OnRagdollToggled(bool enabled)
    {
        for (int i = 0; i < actorComponents.Length; i++)
        {
            actorComponents[i].OnRagdollToggle(enabled);
        }
        OnActorRagdollToggle?.Invoke(this, enabled);
    }

    /// <summary>
    /// A player is driven by input, so the nav agent and AI brain are turned off; losing player
    /// status turns them back on.
    /// </summary>
    void OnMarkedAsPlayer(bool isPlayer)
    {
        this.isPlayer = isPlayer;

        if (isPlayer)
        {
            agent.enabled = false;
            brain.enabled = false;
        }
        else
        {
            agent.enabled = true;
            brain.enabled = true;
        }

        for (int i = 0; i < actorComponents.Length; i++)
        {
            actorComponents[i].OnMarkedAsPlayer(isPlayer);
        }
        OnActorMarkedAsPlayer?.Invoke(this, isPlayer);
    }

    /// <summary>
    /// Demotes the old player before promoting the new one, and null leaves no player. Marking the
    /// current player again sends it false and then true.
    /// </summary>
    public static void MarkAsPlayer(Actor actor)
    {
        PLAYER?.OnMarkedAsPlayer(false);
        PLAYER = actor;
        PLAYER?.OnMarkedAsPlayer(true);
    }

    /// <summary>
    /// Pool callbacks reset the components before the static event, so global listeners see the
    /// reset state.
    /// </summary>
    public void OnObjectSpawned()
    {
        for (int i = 0; i < actorComponents.Length; i++)
        {
            actorComponents[i].OnActorSpawned();
        }
        OnActorSpawned?.Invoke(this);
    }

    public void OnObjectPooled()
    {
        for (int i = 0; i < actorComponents.Length; i++)
        {
            actorComponents[i].OnActorPooled();
        }
        OnActorPooled?.Invoke(this);
    }

    /// <summary>
    /// Unlike the damage and pool relays, team and name changes notify static listeners before the
    /// components.
    /// </summary>
    public void ChangeTeam(int team)
    {
        this.team = team;
        OnActorTeamChanged?.Invoke(this, team);

        for (int i = 0; i < actorComponents.Length; i++)
        {
            actorComponents[i].OnChangedTeam(team);
        }
    }

    public void ChangeName(string name)
    {
        gameObject.name = name;
        OnActorNameChanged?.Invoke(this, name);

        for (int i = 0; i < actorComponents.Length; i++)
        {
            actorComponents[i].OnChangedName(name);
        }
    }
}
