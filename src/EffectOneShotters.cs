/*
 * Static access to one shared particle system. It emits a single hit particle at a world position
 * by first moving the whole system there.
 */
using UnityEngine;
using ELRITRA.Extensions;

public class EffectOneShotters : MonoBehaviour
{
    public static EffectOneShotters instance;

    public ParticleSystem hitReaction;

    void Awake() => instance = this;

    public static void SpawnHit(Vector3 position) {
        instance.hitReaction.transform.position = position;
        instance.hitReaction.Emit(1);
    }
}
