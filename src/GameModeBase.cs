/*
 * Base class for game modes. It provides the static instance, shared actor and enemy lists, damage
 * multipliers, a pause toggle, and a state machine mirrored onto GameManager. It also hooks actor
 * and fighter events through virtual methods that subclasses override. Awake subscribes and builds
 * a culling group of spheres around spawn points; Start gives it the main camera so IsSpawnVisible
 * can answer. OnDestroy unsubscribes, clears the static lists and disposes the culling group.
 * Nested Team and ActionScore hold per-actor scores and per-ActionType counts.
 */
using ELRITRA.Extensions;
using System;
using System.Text;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class GameModeBase : MonoBehaviour
{
    /// <summary>
    /// ActionScore.actionCount is indexed by each value's integer, so reordering these changes
    /// which slot a count lands in.
    /// </summary>
    public enum ActionType { Block, Hit, Dodge, Parry, Counter, Knockout, CounterKnockout, MultiKnockout }

    public enum GameModeState { entry, fight, end }

    public static GameModeBase instance;

    [Header(">>> Base")]
    public GameObject playerPrefab;
    public static bool isPaused;
    public float m_playerDamageMult = 1;
    public float m_enemyDamageMult = .25f;

    /// <summary>
    /// Static, so the lists outlive any one mode; OnDestroy clears them.
    /// </summary>
    public static List<Actor> actors = new List<Actor>();
    public static List<Actor> enemies = new List<Actor>();

    public static event Action<Actor, string, int> OnScoreAdded;
    public static event Action<Team, int, int> OnTeamPlacementChanged;
    public static event Action<GameModeState> OnGameStateChange;

    protected int enemyCounter;

    /// <summary>
    /// Without a mode instance both multipliers are 1, so the inspector's 0.25 for enemies applies
    /// only while a mode exists.
    /// </summary>
    public static float playerDamageMult => instance == null ? 1 : instance.m_playerDamageMult;
    public static float enemyDamageMult => instance == null ? 1 : instance.m_enemyDamageMult;
    public static GameModeState gameState = GameModeState.entry;

    static ActionType[] m_actionTypes;

    /// <summary>
    /// Built once on first use, with one entry per ActionType.
    /// </summary>
    static ActionType[] actionTypes {
        get {
            if (m_actionTypes == null) {
                m_actionTypes = Enum.GetValues(typeof(ActionType)).Cast<ActionType>().ToArray();
            }

            return m_actionTypes;
        }
    }

    public Transform[] spawns;
    BoundingSphere[] spawnBounds;
    CullingGroup spawnCulling;

    protected void ScoreAdded(Actor actor, string reason, int score) => OnScoreAdded?.Invoke(actor, reason, score);
    protected void TeamPlacementChanged(Team team, int oldPlacement, int newPlacement) => OnTeamPlacementChanged?.Invoke(team, oldPlacement, newPlacement);
    protected void GameStateChange(GameModeState gameState) => OnGameStateChange?.Invoke(gameState);

    protected virtual void Awake() {
        instance = this;
        Actor.OnActorSpawned += OnActorSpawned;
        Actor.OnActorPooled += OnActorPooled;
        Actor.OnActorDamage += OnActorDamage;
        Actor.OnActorKilled += OnActorKilled;

        ActorFighter.OnParryStarted += OnParryStarted;
        ActorFighter.OnAttackBlocked += OnAttackBlocked;
        ActorFighter.OnAttackDodged += OnAttackDodged;
        ActorFighter.OnMultikill += OnMultikill;

        spawnCulling = new CullingGroup();
        spawnBounds = new BoundingSphere[spawns.Length];
        for (int i = 0; i < spawns.Length; i++) {
            // Positions are captured once with a fixed radius of 5, so moving a spawn transform
            // later does not update its sphere.
            spawnBounds[i] = new BoundingSphere(spawns[i].position, 5);
        }

        spawnCulling.SetBoundingSpheres(spawnBounds);
        spawnCulling.SetBoundingSphereCount(spawnBounds.Length);
    }

    protected virtual void Start() {
        // IsSpawnVisible relies on this camera; the spheres themselves were registered in Awake.
        spawnCulling.targetCamera = Camera.main;
    }

    protected virtual void OnDestroy() {
        // Clears the instance only if it still points here, so a newer mode that already
        // registered is kept.
        if (instance == this) {
            instance = null;
        }

        actors.Clear();
        enemies.Clear();

        Actor.OnActorSpawned -= OnActorSpawned;
        Actor.OnActorPooled -= OnActorPooled;
        Actor.OnActorDamage -= OnActorDamage;
        Actor.OnActorKilled -= OnActorKilled;

        ActorFighter.OnParryStarted -= OnParryStarted;
        ActorFighter.OnAttackBlocked -= OnAttackBlocked;
        ActorFighter.OnAttackDodged -= OnAttackDodged;
        ActorFighter.OnMultikill -= OnMultikill;

        spawnCulling.Dispose();
    }

    protected virtual void Update() {
    }

    public static void TogglePause(bool enable) {
        // Repeating the current state does nothing. Unpausing always restores a time scale of 1,
        // not whatever scale was set before.
        if (enable == isPaused) {
            return;
        }
            
        isPaused = enable;
        Time.timeScale = isPaused ? 0 : 1;
    }

    protected void ChangeGameState(GameModeState newState) {
        // The mode's own event fires before GameManager's. Entry and end map to Cutscene and fight
        // maps to Game, which decides whether views pause the game.
        gameState = newState;
        OnGameStateChange?.Invoke(newState);

        switch (newState) {
            case GameModeState.entry:
                GameManager.ChangeGameState(GameState.Cutscene);
                break;

            case GameModeState.fight:
                GameManager.ChangeGameState(GameState.Game);
                break;

            case GameModeState.end:
                GameManager.ChangeGameState(GameState.Cutscene);
                break;
        }
    }

    protected virtual void OnActorSpawned(Actor actor) {
        // Keeps each actor in the list at most once.
        if (!actors.Contains(actor)) {
            actors.Add(actor);
        }
    }

    protected virtual void OnActorPooled(Actor actor) {
        // Pooled actors leave the shared list, so it only holds actors in play.
        if (actors.Contains(actor)) {
            actors.Remove(actor);
        }
    }

    protected virtual void OnActorDamage(Actor actor, DamageData data) {
    }

    protected virtual void OnActorKilled(Actor actor, DamageData data) {
    }

    protected virtual void OnMultikill(Actor attacker, Actor[] victims) { 
    }

    protected virtual void OnParryStarted(Actor attacker, Actor victim, TakedownAnimationConfig config) {
    }

    protected virtual void OnAttackBlocked(Actor attacker, Actor victim) { 
    }

    protected virtual void OnAttackDodged(Actor attacker, Actor victim) { 
    }

    protected virtual void SavePlayerStats() {
    }

    protected bool IsSpawnVisible(int index) => spawnCulling.IsVisible(index);

    public class Team
    {
        public int id = -1;
        public int placement = -1;

        public Dictionary<Actor, ActionScore> actorScore = new Dictionary<Actor, ActionScore>();

        StringBuilder sb = new StringBuilder();

        public Team(int id) {
            this.id = id;
        }

        /// <summary>
        /// Sums every actor's total score; a team with no actors scores 0.
        /// </summary>
        public int GetTeamScore() {
            int total = 0;
            foreach (KeyValuePair<Actor, ActionScore> pair in actorScore) {
                total += pair.Value.totalScore;
            }
            return total;
        }

        /// <summary>
        /// Adds the count stored at this action's index for every actor on the team.
        /// </summary>
        public int GetTeamActionCount(ActionType type) {
            int total = 0;
            foreach (KeyValuePair<Actor, ActionScore> pair in actorScore) {
                total += pair.Value.actionCount[(int)type];
            }
            return total;
        }

        /// <summary>
        /// Reuses the team's StringBuilder after clearing it. The header shows the total with group
        /// separators, followed by one line per actor with its score record.
        /// </summary>
        public override string ToString() {
            sb.Clear();
            sb.AppendLine(string.Format("Team info [{0:N0}]", GetTeamScore()));
            foreach (KeyValuePair<Actor, ActionScore> pair in actorScore) {
                sb.AppendLine(string.Format("{0} {1}", pair.Key, pair.Value));
            }
            return sb.ToString();
        }
    }

    public class ActionScore
    {
        public int totalScore = 0;
        /// <summary>
        /// One slot per ActionType, sized from the cached enum values.
        /// </summary>
        public int[] actionCount = new int[actionTypes.Length];

        public override string ToString() {
            return string.Format("Total score: {0:N0}, actions:{1}", totalScore, actionCount.PrintArray());
        }
    }

}
