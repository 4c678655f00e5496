/*
 * Runs a timed round: a coroutine moves through entry, fight and end stages, spawning the player
 * and AI enemies, while Update counts the timer down only during fight. At the end it ranks teams,
 * saves stats, shows the end screen and plays a win or lose clip. Damage, kill, multikill, parry,
 * block and dodge callbacks from the base mode feed scoring methods that all funnel into AddScore,
 * which counts actions per actor, creates team records on demand, re-ranks teams and reports
 * labelled points. The score collections are static, so OnDestroy clears them.
 */
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using ELRITRA.Extensions;
using ELRITRA.PoolingSystem;
using static ELRITRA.Debugging;

public class SlapFestGM : GameModeBase, IRoundTimer
{
    //Timer

    [SerializeField] float roundTime = 120f;
    /// <summary>
    /// roundTime is reset to maxTime when the round starts, so the inspector value is replaced and
    /// each round lasts maxTime seconds of scaled time.
    /// </summary>
    public float timeLeft => roundTime;
    public float maxTime { get; } = 120f;


    // Game mode properties
    public int maxActors = 3;

    [Header("Scoring values")]
    // Actions
    public int parryScore = 50;
    public int blockScore = 5;
    public int dodgeScore = 75;

    [Header("Scoring multipliers")]
    // Multipliers
    public float hitScoreMult = 1f;
    public float parryScoreMult = 1.5f;
    public float eliminationScoreMult = 1f;
    public float multikillScoreMult = .75f;

    [Header("Scoring names")]
    // Scoring labels
    public string hitAction = "Удар";
    public string parryHitAction = "Контратака";
    public string eliminationAction = "Устранение";
    public string parryAction = "Перехват";
    public string blockAction = "Блок";
    public string dodgeAction = "Уворот";
    public string counterKnockoutAction = "Устранение с перехватом";
    public string multikillAction = "Множественное устранение";

    [Header(">>> Slap fest")]
    // Sound
    public AudioClip[] winSFX;
    public AudioClip[] loseSFX;

    // Score data

    public static Dictionary<Actor, ActionScore> actorScore = new Dictionary<Actor, ActionScore>();
    /// <summary>
    /// teamScore maps a team id to its Team record; sortedTeams is the ranking that
    /// UpdateLeaderBoard rebuilds. Like actorScore these are static and persist until OnDestroy.
    /// </summary>
    public static Dictionary<int, Team> teamScore = new Dictionary<int, Team>();
    public static Team[] sortedTeams = new Team[0];



    // Private methods

    protected override void Start()
    {
        base.Start();
        // The round runs as a coroutine on this component, so deactivating or destroying its
        // GameObject stops it.
        StartCoroutine(GameStateProgression());
    }
    protected override void OnDestroy()
    {
        base.OnDestroy();
        // Without clearing, the static collections would carry this match's actors and teams into
        // the next mode instance.
        actorScore.Clear();
        teamScore.Clear();
        sortedTeams = new Team[0];
    }
    protected override void Update()
    {
        base.Update();

        // Check if fight started
        if (gameState == GameModeState.fight)
        {
            // Change timer
            roundTime -= Time.deltaTime;
        }
    }
    IEnumerator GameStateProgression()
    {
        // Reset timer
        roundTime = maxTime;

        // Wait until actor spawns
        yield return null;

        // Move to entry stage
        ChangeGameState(GameModeState.entry);

        // Start spawning actors
        StartCoroutine(Spawning());

        // Wait while actors will spawn and do their stuff
        yield return CoroutineExtensions.GetScaledYield(1f);

        // Move to battle stage
        ChangeGameState(GameModeState.fight);

        // Start timer
        GameTimer.AssignTimer(this);
        GameTimer.ToggleTimer(true);

        // Start music
        MusicManager.PlayFightTheme();

        // Show gameplay screen
        GameplayScreen.Show();

        // Wait while there is time left
        while (timeLeft > 0)
        {
            // Update lowers roundTime each frame during fight, so it usually ends below zero, e.g.
            // 0.01 left minus a 0.016 frame gives -0.006; the next step sets it to 0.
            yield return null;
        }

        // Reset remaining seconds
        roundTime = 0f;

        // Move to end stage
        ChangeGameState(GameModeState.end);

        // Disable timer
        GameTimer.ToggleTimer(false);

        // Lower music volume
        MusicManager.ChangeVolume(.25f);

        // Hide gameplay screen
        GameplayScreen.Hide();

        // Wait a bit
        yield return CoroutineExtensions.GetScaledYield(1f);

        // Update leaderboard
        UpdateLeaderBoard();

        // Save player stats
        SavePlayerStats();

        // Show results
        SlapFestEndscreen.Show();

        // Play SFX
        SFXOneShotters.PlayCustomSFX(sortedTeams.Length > 0 && sortedTeams[0].id == 0 ? winSFX.GetRandom() : loseSFX.GetRandom(), false, Camera.main.transform.position, null);
    }
    /// <summary>
    /// Index 0 becomes the player on team 0 and each later index an AI enemy on team 1. Because i
    /// stays below maxActors, i % maxActors equals i, so spawns needs at least maxActors entries.
    /// </summary>
    IEnumerator Spawning()
    {
        // Wait until actor spawns
        yield return null;

        // Spawn enemies
        for (int i =  0; i < maxActors; i++)
        {
            // Pick spawn position & rotation
            Vector3 spawnPosition = spawns[i % maxActors].position;
            Quaternion spawnRotation = spawns[i % maxActors].rotation;

            // If it is first actor spawn player and continue
            if (i == 0)
            {
                Actor.MarkAsPlayer(ObjectPooler.GetFromPool(playerPrefab, spawnPosition, spawnRotation).GetComponent<Actor>());
                Actor.PLAYER.ChangeTeam(0);
                Actor.PLAYER.ChangeName("Player");
                Actor.PLAYER.anim.animator.SetFloat("attackSpeed", 1f);
                CameraBehaviour.AssignTarget(Actor.PLAYER);
                continue;
            }

            // Spawn actor
            GameObject enemy = ObjectPooler.GetFromPool(playerPrefab, spawnPosition, spawnRotation);
            Actor actor = enemy.GetComponent<Actor>();
            enemies.Add(actor);

            // Setup actor
            actor.ChangeTeam(1);
            // Post-increment: this enemy takes the current counter value and the next one gets the
            // following number.
            actor.ChangeName("Enemy_" + enemyCounter++);

            // Attach clothes
            if (ClothingManager.instance.clothes.Count > 0)
            {
                // Integer Random.Range excludes the upper bound, so each enemy gets one or two
                // ChangeClothes calls.
                int clothesCount = UnityEngine.Random.Range(1, 3);
                for (int j = 0; j < clothesCount; j++)
                {
                    enemy.GetComponent<ActorClothes>().ChangeClothes(ClothingManager.instance.clothes.GetRandom());
                }
            }

            // Attach AI controller
            if (!enemy.TryGetComponent<SimpleAI>(out var ai))
            {
                // A pooled enemy can already carry a SimpleAI from an earlier spawn, so one is
                // added only when missing and ResetBrain runs in both cases.
                ai = enemy.AddComponent<SimpleAI>();
            }
            ai.ResetBrain();
        }
    }
    public void UpdateLeaderBoard()
    {
        // Teams rank by total score, then ties are broken by action counts in this order, counter
        // knockouts first and blocks last. E.g. two teams on 100 points with no counter knockouts
        // and 1 vs 2 knockouts: the team with 2 ranks higher. LINQ ordering is stable, so fully
        // tied teams keep their teamScore enumeration order.
        sortedTeams = (from pair in teamScore
                      orderby pair.Value.GetTeamScore() descending,
                      pair.Value.GetTeamActionCount(ActionType.CounterKnockout) descending,
                      pair.Value.GetTeamActionCount(ActionType.Knockout) descending,
                      pair.Value.GetTeamActionCount(ActionType.MultiKnockout) descending,
                      pair.Value.GetTeamActionCount(ActionType.Counter) descending,
                      pair.Value.GetTeamActionCount(ActionType.Parry) descending,
                      pair.Value.GetTeamActionCount(ActionType.Dodge) descending,
                      pair.Value.GetTeamActionCount(ActionType.Hit) descending,
                      pair.Value.GetTeamActionCount(ActionType.Block) descending
                      select pair.Value).ToArray();

        // Update team placment
        for (int i = 0; i < sortedTeams.Length; i++)
        {
            // Check if team placment has changed
            if (sortedTeams[i].placement != i + 1)
            {
                // Call function
                TeamPlacementChanged(sortedTeams[i], sortedTeams[i].placement, i + 1);
                // Placements are 1-based; TeamPlacementChanged gets the old and new placement
                // before the stored value is overwritten, and only for teams whose rank moved.
                sortedTeams[i].placement = i + 1;
            }
        }
    }


    // Listeners

    protected override void OnActorSpawned(Actor actor)
    {
        base.OnActorSpawned(actor);
        // Dictionary.Add throws on a duplicate key, so a reused pooled actor must have had its
        // entry removed in OnActorPooled before it spawns again.
        actorScore.Add(actor, new ActionScore());
    }
    protected override void OnActorPooled(Actor actor)
    {
        base.OnActorPooled(actor);
        actorScore.Remove(actor);
    }
    protected override void OnActorDamage(Actor actor, DamageData data)
    {
        base.OnActorDamage(actor, data);
        AddHitScore(data);
    }
    protected override void OnActorKilled(Actor actor, DamageData data)
    {
        base.OnActorKilled(actor, data);
        // A killing blow scores its damage as a hit plus the elimination bonus, e.g. 30 damage
        // finishing a 100 max-health actor gives 30 and 100 at default multipliers.
        AddHitScore(data);
        AddEliminationScore(actor, data);
    }
    protected override void OnMultikill(Actor attacker, Actor[] victims)
    {
        base.OnMultikill(attacker, victims);
        AddMultikillScore(attacker, victims);
    }
    protected override void OnParryStarted(Actor attacker, Actor victim, TakedownAnimationConfig config)
    {
        base.OnParryStarted(attacker, victim, config);
        AddParryScore(attacker);
    }
    protected override void OnAttackBlocked(Actor attacker, Actor victim)
    {
        base.OnAttackBlocked(attacker, victim);
        // Block and dodge points go to the victim argument, the defending actor, not the attacker.
        AddBlockScore(victim);
    }
    protected override void OnAttackDodged(Actor attacker, Actor victim)
    {
        base.OnAttackDodged(attacker, victim);
        AddDodgeScore(victim);
    }


    // Scoring methods

    public void AddHitScore(DamageData hit)
    {
        // Actors without an actorScore entry, such as ones not reported as spawned or already
        // pooled, score nothing.
        if (!actorScore.ContainsKey(hit.attacker)) { return; }
        // Casts truncate: 17 damage at default multipliers gives 17, and as a parry hit (int)(17 *
        // 1.5) = 25, recorded as Counter instead of Hit.
        int value = (int)(hit.amount * hitScoreMult);
        if (hit.isParryHit) { value = (int)(value * parryScoreMult); }
        AddScore(hit.attacker, hit.isParryHit ? ActionType.Counter : ActionType.Hit, value);
    }
    public void AddEliminationScore(Actor victim, DamageData hit)
    {
        if (!actorScore.ContainsKey(hit.attacker)) { return; }
        // The value comes from the victim's max health, not the damage dealt: max health 100 gives
        // 100, or 150 as a counter knockout.
        int value = (int)(victim.health.maxHealth * eliminationScoreMult);
        if (hit.isParryHit) { value = (int)(value * parryScoreMult); }
        AddScore(hit.attacker, hit.isParryHit ? ActionType.CounterKnockout : ActionType.Knockout, value);
    }
    public void AddMultikillScore(Actor attacker, Actor[] victims)
    {
        if (!actorScore.ContainsKey(attacker)) { return; }
        int total = 0;
        // Each victim's max health is truncated before summing and the sum is then scaled, e.g.
        // three 100-health victims give (int)(300 * 0.75) = 225.
        for (int i = 0; i < victims.Length; i++)
        {
            total += (int)victims[i].health.maxHealth;
        }
        total = (int)(total * multikillScoreMult);
        AddScore(attacker, ActionType.MultiKnockout, total);
    }
    public void AddParryScore(Actor actor)
    {
        if (!actorScore.ContainsKey(actor)) { return; }
        AddScore(actor, ActionType.Parry, parryScore);
    }
    public void AddBlockScore(Actor actor)
    {
        if (!actorScore.ContainsKey(actor)) { return; }
        AddScore(actor, ActionType.Block, blockScore);
    }
    public void AddDodgeScore(Actor actor)
    {
        if (!actorScore.ContainsKey(actor)) { return; }
        AddScore(actor, ActionType.Dodge, dodgeScore);
        ScoreAdded(actor, dodgeAction, dodgeScore); // For nervous players
    }
    /// <summary>
    /// Indexes actorScore directly, so callers must check ContainsKey first; actionCount is indexed
    /// by the ActionType's integer value. Outside the fight stage both the points and the action
    /// count are dropped.
    /// </summary>
    public void AddScore(Actor actor, ActionType type, int score)
    {
        // Check if fight
        if (gameState != GameModeState.fight) { return; }

        // Update actor data
        actorScore[actor].actionCount[(int)type] += 1;
        actorScore[actor].totalScore += score;

        // Get team
        if (!teamScore.TryGetValue(actor.team, out Team team))
        {
            // A team record appears on its team's first scored action, so teams that never score
            // are absent from sortedTeams.
            team = new Team(actor.team);
            teamScore.Add(actor.team, team);
        }

        // Get actor data
        if (!team.actorScore.TryGetValue(actor, out var _))
        {
            // ActionScore must be a class, since its fields are modified through the dictionary
            // indexer, so the team shares the actor's instance and later updates show up in both.
            team.actorScore.Add(actor, actorScore[actor]);
        }

        // Get label
        string label = "";
        // ActionType values without a case fall back to the enum name as their label.
        switch (type)
        {
            case ActionType.Block: label = blockAction; break;
            case ActionType.Hit: label = hitAction; break;
            case ActionType.Dodge: label = dodgeAction; break;
            case ActionType.Parry: label = parryAction; break;
            case ActionType.Counter: label = parryHitAction; break;
            case ActionType.Knockout: label = eliminationAction; break;
            case ActionType.CounterKnockout: label = counterKnockoutAction; break;
            case ActionType.MultiKnockout: label = multikillAction; break;
            default: label = type.ToString(); break;
        }

        // Update pos
        UpdateLeaderBoard();

        // Update UI
        ScoreAdded(actor, label, score);
    }


    // Data

    protected override void SavePlayerStats()
    {
        // Adds nothing mode-specific; only the base behaviour runs.
        base.SavePlayerStats();
    }
}
