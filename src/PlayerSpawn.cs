/*
 * Spawns the pooled prefab here, registers it as the player on team 0 named Player, applies the
 * configured attributes and makes it the camera target.
 */
using ELRITRA.PoolingSystem;
using UnityEngine;

public class PlayerSpawn : SpawnPoint
{
    public ActorAttributes attributes;

    public override GameObject Spawn()
    {
        GameObject player = ObjectPooler.GetFromPool(prefab, transform.position, transform.rotation);
        Actor actor = player.GetComponent<Actor>();
        Actor.MarkAsPlayer(actor);
        Actor.PLAYER.ChangeTeam(0);
        Actor.PLAYER.ChangeName("Player");
        Actor.PLAYER.attributes = attributes;
        CameraBehaviour.AssignTarget(actor);
        return player;
    }
}
