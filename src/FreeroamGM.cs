/*
 * Free-roam game mode: Start enters the entry state and starts spawning. After a one-second yield
 * it switches to fight and shows the gameplay screen. Spawning places pooled actors at
 * playerSpawn; index 0 becomes the player on team 0 and the camera target. The shared actors list
 * follows spawns and kills.
 */
using System.Collections;
using ELRITRA.Extensions;
using ELRITRA.PoolingSystem;
using UnityEngine;

public class FreeroamGM : GameModeBase
{
    [Header(">>> Freeroam")]
    public float diffOverTime = 1;
    public Transform playerSpawn;

    protected override void Start() {
        base.Start();

        StartCoroutine(GameStateProgression());
    }

    IEnumerator GameStateProgression() {
        ChangeGameState(GameModeState.entry);

        StartCoroutine(Spawning());

        yield return 1f.GetScaledYield();

        ChangeGameState(GameModeState.fight);

        GameplayScreen.Show();
    }

    protected override void OnActorSpawned(Actor actor) {
        base.OnActorSpawned(actor);

        // Keeps each actor in the shared list at most once.
        if (!actors.Contains(actor)) {
            actors.Add(actor);
        }
    }

    protected override void OnActorKilled(Actor actor, DamageData data) {
        base.OnActorKilled(actor, data);
        // Drops killed actors right away; the base class also removes them when they return to the
        // pool.
        actors.Remove(actor);
    }

    IEnumerator Spawning() {
        yield return null;

        int amount = 1;
        // Index 0 spawns the player; each later index spawns an enemy on team 1 at the same spawn
        // point with a numbered name.
        for (int i = 0; i < amount; i++) {
            Transform t = playerSpawn;
            Vector3 position = t.position;
            Quaternion rotation = t.rotation;
            if (i == 0) {
                Actor.MarkAsPlayer(ObjectPooler.GetFromPool(playerPrefab, position, rotation).GetComponent<Actor>());

                Actor.PLAYER.ChangeTeam(0);
                Actor.PLAYER.ChangeName("Player");
                
                Actor.PLAYER.anim.animator.SetFloat("attackSpeed", 1);
                CameraBehaviour.AssignTarget(Actor.PLAYER);
            }
            else {
                GameObject pooled = ObjectPooler.GetFromPool(playerPrefab, position, rotation);
                Actor instance = pooled.GetComponent<Actor>();
                enemies.Add(instance);
                instance.ChangeTeam(1);
                instance.ChangeName("Enemy_" + enemyCounter++);

                if (ClothingManager.instance.clothes.Count > 0) {
                    // Random.Range with integers excludes the maximum, so j is 1 or 2 clothing
                    // changes.
                    for (int j = Random.Range(1, 3), k = 0; k < j; k++) {
                        pooled.GetComponent<ActorClothes>().ChangeClothes(ClothingManager.instance.clothes.GetRandom());
                    }
                }

                // Reuses an AI already on the pooled object, adds one only if missing, and resets
                // its brain in both cases.
                if (!pooled.TryGetComponent<SimpleAI>(out SimpleAI ai)) {
                    ai = pooled.AddComponent<SimpleAI>();
                }

                ai.ResetBrain();
            }
        }
    }
}
