using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ELRITRA.Extensions;
using ELRITRA.PoolingSystem;

/// <summary>
/// Endless wave mode: each wave's enemy count grows with the wave number, with a cap on how many
/// are alive at once.
/// </summary>
public class SurvivalGM : GameModeBase
{
    [Header(">>> Survival")]
    public float difficultyOverWave = 1f;
    public int maxEnemiesAtOnce = 5;
    /// <summary>
    /// Scale factors in the per-wave enemy count formula below.
    /// </summary>
    public float modA = 1.5f;
    public float modB = 5f;

    public Transform playerSpawn;
    public float slowdownScale = .1f;
    public float slowdownDuration = 2f;

    public int wave;
    public int enemiesLeft;

    public ActorAttributes playerAttributes;
    public ActorAttributes botsAttributs;

    // Private

    protected override void Start()
    {
        base.Start();
        StartCoroutine(GameStateProgression());
    }
    IEnumerator GameStateProgression()
    {
        // Move to entry stage
        ChangeGameState(GameModeState.entry);

        // Spawn actors
        StartCoroutine(Spawning());

        // Wait while actors will spawn
        yield return CoroutineExtensions.GetScaledYield(1f);

        // Move to battle stage
        ChangeGameState(GameModeState.fight);

        // Show gameplay screen
        GameplayScreen.Show();

        // Generate waves
        StartCoroutine(WaveGenerator());

        // Start cleanup
        StartCoroutine(Cleanup());
    }
    IEnumerator Spawning()
    {
        // Wait a bit
        yield return null;

        // Spawn actor on player spawn
        Transform spawn = this.playerSpawn;
        Vector3 spawnPosition = spawn.position;
        Quaternion spawnRotation = spawn.rotation;
        Actor.MarkAsPlayer(ObjectPooler.GetFromPool(playerPrefab, spawnPosition, spawnRotation).GetComponent<Actor>());

        // Setup actor
        Actor.PLAYER.ChangeTeam(0);
        Actor.PLAYER.ChangeName("Player");
        Actor.PLAYER.attributes = playerAttributes;
        Actor.PLAYER.clothes.ChangeClothes(ClothingManager.GetBaseItem(ClothingSlot.head));
        Actor.PLAYER.clothes.ChangeClothes(ClothingManager.GetBaseItem(ClothingSlot.torso));
        Actor.PLAYER.clothes.ChangeClothes(ClothingManager.GetBaseItem(ClothingSlot.legs));
        CameraBehaviour.AssignTarget(Actor.PLAYER);
    }
    IEnumerator WaveGenerator()
    {
        yield return null;
        wave++;
        enemiesLeft = GetEnemyCountPerWave(wave);
        Debug.Log($"Wave #{wave}, enemies:{enemiesLeft}");

        while (enemiesLeft > 0)
        {
            // Unscaled wait so wave pacing is unaffected by the end-of-wave slowdown.
            yield return CoroutineExtensions.GetUnscaledYield(1f);

            // Spawn enemies until max at once is met
            if (enemies.Count >= maxEnemiesAtOnce) { continue; }
            // Stops spawning once the alive enemies already cover all that remain for the wave.
            if (enemiesLeft - enemies.Count <= 0) { continue; }

            SpawnEnemies();
        }

        yield return CoroutineExtensions.GetUnscaledYield(3f);
        // Restarted as a new coroutine so each wave begins with a fresh increment.
        StartCoroutine(WaveGenerator());
    }
    /// <summary>
    /// Each pass reschedules itself, running roughly once per real-time second.
    /// </summary>
    IEnumerator Cleanup()
    {
        // Wait until next cleanup
        yield return new WaitForSecondsRealtime(1f);

        // Check all actors if they should be removed
        for (int i = actors.Count - 1; i >= 0; i--)
        {
            // Skip alive actors
            if (actors[i].health.currentHealth > 0) { continue; }

            // Get last time hit
            float timeSinceLastHit = Time.time - actors[i].health.GetLastHitTime();

            // Calculate distance from main camera
            float dist = (Camera.main.transform.position - actors[i].transform.position).sqrMagnitude;

            // Check if it passes criteria
            if (timeSinceLastHit > 10f && !actors[i].isVisible && dist > 100f)
            {
                // Despawns only bodies dead for over 10s, off screen and farther than 10 units
                // (squared distance 100).
                DespawnActor(actors[i]);
            }

        }

        // Request next check
        StartCoroutine(Cleanup());
    }
    void SpawnEnemies()
    {
        // Spawn actors until max at once is met
        while (enemies.Count < enemiesLeft && enemies.Count < maxEnemiesAtOnce)
        {
            // Get spawns
            List<Transform> availableSpawns = spawns.ToList();

            // Remove visible spawns
            for (int i = availableSpawns.Count - 1; i >= 0; i--)
            {
                // Index i matches the spawns list because removal runs backwards over a copy of
                // the same order.
                if (IsSpawnVisible(i)) { availableSpawns.RemoveAt(i); }
            }

            // Check if there are no spawns
            if (availableSpawns.Count == 0) { return; }

            // Pick random spawn
            Transform spawn = availableSpawns.GetRandom();
            Vector3 spawnPosition = spawn.position;
            Quaternion spawnRotation = spawn.rotation;

            // Spawn actor
            GameObject enemy = ObjectPooler.GetFromPool(playerPrefab, spawnPosition, spawnRotation);
            Actor actor = enemy.GetComponent<Actor>();
            enemies.Add(actor);

            // Setup actor
            actor.ChangeTeam(1);
            actor.ChangeName("Enemy_" + enemyCounter++);
            actor.attributes = botsAttributs;

            // Attach clothes
            if (ClothingManager.instance.clothes.Count > 0)
            {
                int clothesCount = UnityEngine.Random.Range(1, 3);
                for (int j = 0; j < clothesCount; j++)
                {
                    enemy.GetComponent<ActorClothes>().ChangeClothes(ClothingManager.instance.clothes.GetRandom());
                }
            }

            // Attach AI controller
            if (!enemy.TryGetComponent<SimpleAI>(out var ai))
            {
                ai = enemy.AddComponent<SimpleAI>();
            }
            ai.ResetBrain();
        }
    }
    void DespawnActor(Actor actor)
    {
        ObjectPooler.ReturnToPool(actor.gameObject);
        enemies.Remove(actor);

        Debug.Log($"DespawnActor({actor.name})");
    }


    void OnGUI()
    {
        GUILayout.Label($"enemiesLeft:{enemiesLeft}");
        GUILayout.Label($"enemies:{enemies.Count}");
    }


    //Overrides

    protected override void OnActorKilled(Actor actor, DamageData data)
    {
        base.OnActorKilled(actor, data);
        // Only counts enemies this mode spawned, so the player's death leaves the wave counters
        // untouched.
        if (!enemies.Contains(actor)) { return; }
        enemiesLeft--;
        enemies.Remove(actor);

        // Check if that was the last enemy
        if (enemiesLeft <= 0)
        {
            // Slowmotion cinematic
            TimeManager.ChangeScale(slowdownScale, slowdownDuration);
        }
    }


    // Formulas

    int GetEnemyCountPerWave(int wave)
    {
        // e.g. wave 1: ceil(sqrt(5)*1.5)=ceil(3.35)=4; wave 4: ceil(sqrt(20)*1.5)=7.
        return Mathf.CeilToInt(Mathf.Sqrt(wave * modB) * modA);
    }
}
