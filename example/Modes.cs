// The game-mode scenes (SlapFest, Survival, Freeroam, TestMission), as their Unity scenes would hold them.
using UnityEngine;
using UnityEngine.Events;
using static Build;

static partial class Scenes
{
    static void SlapFest()
    {
        var gm = Add<SlapFestGM>(null, "SlapFestGM");
        gm.playerPrefab = actorPrefab;
        gm.spawns = new[] { Point("Spawn0", 0f, 0f, 0f), Point("Spawn1", -2f, 5f, 180f), Point("Spawn2", 2f, 5f, 180f) };
        gm.winSFX = new[] { Clip("WinSFX", 2f) };
        gm.loseSFX = new[] { Clip("LoseSFX", 2f) };
    }

    // Enemies come from the four spawns 15 units around the player, the one ahead in the camera's view.
    static void Survival()
    {
        var gm = Add<SurvivalGM>(null, "SurvivalGM");
        gm.playerPrefab = quicksterPrefab;
        gm.playerSpawn = Point("PlayerSpawn", 0f, 0f, 0f);
        gm.spawns = new[] { Point("SpawnN", 0f, 15f, 180f), Point("SpawnE", 15f, 0f, 270f), Point("SpawnS", 0f, -15f, 0f), Point("SpawnW", -15f, 0f, 90f) };
        gm.playerAttributes = Asset<ActorAttributes>("PlayerAttributes");
        gm.botsAttributs = Asset<ActorAttributes>("BotAttributes");
    }

    static void Freeroam()
    {
        var gm = Add<FreeroamGM>(null, "FreeroamGM");
        gm.playerPrefab = actorPrefab;
        gm.playerSpawn = Point("PlayerSpawn", 0f, 0f, 0f);
        gm.spawns = new Transform[0];

        var crate = Obj(null, "Crate");
        crate.layer = propLayer;
        crate.transform.position = new Vector3(0f, 0.5f, 3f);
        crate.AddComponent<Rigidbody>().mass = 5f;
        crate.AddComponent<CapsuleCollider>().height = 1f;

        var dummy = Point("AnimatedDummy", 3f, 3f, 180f).gameObject;
        dummy.AddComponent<Animator>().runtimeAnimatorController = actorPrefab.GetComponent<Animator>().runtimeAnimatorController;
        var pose = dummy.AddComponent<AnimatedDummy>();
        pose.stateName = "top_right";
        pose.stateTime = 0.5f;

        LockedDoor("Door", -3f, 3f);
    }

    // The key's trigger on the way in, then the cellar door (its lock at hand on the right) and the cellar's trigger.
    static void TestMission()
    {
        var mission = Add<TestMission>(null, "TestMission");
        mission.playerSpawn = Point("PlayerSpawn", 0f, 0f, 0f).gameObject.AddComponent<PlayerSpawn>();
        mission.playerSpawn.prefab = actorPrefab;
        mission.playerSpawn.attributes = Asset<ActorAttributes>("PlayerAttributes");
        mission.firstKeyTrigger = Zone("KeyTrigger", 3f);
        mission.cellarDoor = LockedDoor("CellarDoor", 0f, 6f);
        mission.cellarDoorTrigger = Zone("CellarTrigger", 9f);
        var cellar = mission.cellarDoorTrigger.gameObject;
        mission.firstKeyTrigger.OnPlayerEntered.AddPersistentListener(() => cellar.SetActive(true));
    }

    static Transform Point(string name, float x, float z, float yaw)
    {
        var t = Obj(null, name).transform;
        t.SetPositionAndRotation(new Vector3(x, 0f, z), Quaternion.Euler(0f, yaw, 0f));
        return t;
    }

    static TriggerZone Zone(string name, float z)
    {
        var zone = Point(name, 0f, z, 0f).gameObject;
        var shape = zone.AddComponent<CapsuleCollider>();
        shape.isTrigger = true;
        shape.center = new Vector3(0f, 1f, 0f);
        var trigger = zone.AddComponent<TriggerZone>();
        trigger.OnPlayerEntered = new UnityEvent();
        return trigger;
    }

    // A door on the Prop layer, kinematic while locked, and its lock half a unit to the right and in front, at hip height.
    static Door LockedDoor(string name, float x, float z)
    {
        var go = Point(name, x, z, 0f).gameObject;
        go.layer = propLayer;
        go.AddComponent<Rigidbody>().isKinematic = true;
        var shape = go.AddComponent<CapsuleCollider>();
        shape.center = new Vector3(0f, 1f, 0f);
        var door = go.AddComponent<Door>();
        var doorLock = Obj(null, name + "Lock");
        doorLock.transform.position = new Vector3(x + 0.5f, 1f, z - 0.5f);
        var handle = doorLock.AddComponent<SphereCollider>();
        handle.isTrigger = true;
        handle.radius = 0.25f;
        doorLock.AddComponent<DoorLock>().doors = new[] { door };
        return door;
    }
}
