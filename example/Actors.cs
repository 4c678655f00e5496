// The actor prefab, its animator controller and the AnimationInfo asset, as the Unity project's assets hold them.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.AI;
using static Build;
using static UnityEngine.HumanBodyBones;

static partial class Scenes
{
    // The project's layers: actor capsules, ragdoll bones, pushable props.
    public const int actorLayer = 8, boneLayer = 9, propLayer = 10;

    // Punch and kick can be blocked; a parried punch plays reversal_A on the parrier, reversal_B on the puncher.
    public static AnimationInfo animationInfo = NewAnimationInfo();

    // Prefabs go with an engine reset, so they are built again when next asked for.
    static GameObject m_actor, m_quickster;
    public static GameObject actorPrefab => m_actor ? m_actor : m_actor = Prefab(() => NewActor<SimpleAI>("Actor"));
    public static GameObject quicksterPrefab => m_quickster ? m_quickster : m_quickster = Prefab(() => NewActor<QuicksterAI>("Quickster"));

    static RuntimeAnimatorController m_controller;
    static RuntimeAnimatorController actorController => m_controller ??= NewController();

    static AnimationInfo NewAnimationInfo()
    {
        var info = Asset<AnimationInfo>("AnimationInfo");
        info.blockableAttacks.AddRange(new[] { "punch", "kick" });
        info.reversals.Add(new TakedownAnimationConfig
        {
            attackName = "punch", animationLength = 2f, targetMatchTime = 0.3f,
            reversalNameA = "reversal_A", offsetA = new Vector3(0f, 0f, -0.5f),
            reversalNameB = "reversal_B", offsetB = new Vector3(0f, 0f, -0.5f),
        });
        return info;
    }

    static GameObject NewActor<TBrain>(string name) where TBrain : SimpleAI
    {
        EngineHost.SetLayerName(actorLayer, "Actor");
        EngineHost.SetLayerName(boneLayer, "Ragdoll");
        EngineHost.SetLayerName(propLayer, "Prop");
        var root = new GameObject(name) { layer = actorLayer };
        root.AddComponent<Animator>().runtimeAnimatorController = actorController;
        var bones = Skeleton(root);
        var capsule = root.AddComponent<CharacterController>();
        capsule.center = new Vector3(0f, 0.9f, 0f);
        capsule.height = 1.8f;
        capsule.radius = 0.3f;
        root.AddComponent<NavMeshAgent>();
        root.AddComponent<Actor>();
        root.AddComponent<ActorAnimator>();
        // Input is read first in each frame, so the motor and the fighter act on this frame's keys.
        root.AddComponent<ActorInput>();
        // Steering turns by angle * rotationSpeed per second.
        root.AddComponent<ActorMotor>().rotationSpeed = 10f;
        var fighter = root.AddComponent<ActorFighter>();
        fighter.attackBone = new[] { RightHand, LeftHand, RightFoot, LeftFoot }.Select(b => bones[b]).ToArray();
        fighter.hitScanMask = 1 << boneLayer | 1 << propLayer;
        fighter.targetScanMask = 1 << actorLayer;
        root.AddComponent<ActorHealth>();
        var ragdoll = root.AddComponent<ActorRagdoll>();
        ragdoll.holdToGetup = 1f;
        ragdoll.blendTime = 0.5f;
        ragdoll.ragdollPushList = pushList;
        ragdoll.getupStates = new List<ActorRagdoll.GetupState>
        {
            new ActorRagdoll.GetupState { stateName = "getup_back" },
            new ActorRagdoll.GetupState { stateName = "getup_front", directionOffset = 180f },
        };
        var clothes = root.AddComponent<ActorClothes>();
        clothes.skeletonRoot = bones[Hips].transform;
        clothes.clothes = new[] { new EquippedCloth(), new EquippedCloth(), new EquippedCloth() };
        root.AddComponent<TBrain>();
        root.AddComponent<AbilityExecutor>();
        root.AddComponent<ActorStats>();
        root.AddComponent<PropPusher>().mask = 1 << propLayer;
        // The ground ring: a canvas of its own, its filler showing health.
        var marker = Panel(root, "Marker").AddComponent<ActorMarker>();
        marker.healthFiller = Img(marker.gameObject, "Ring");
        return root;
    }

    // A 1.8 m humanoid in A-pose, Hips the first child: each bone a kinematic BodyBone with a trigger capsule
    // (centre, radius, height, axis) from its joint and a CharacterJoint on its parent bone's body.
    static Dictionary<HumanBodyBones, BodyBone> Skeleton(GameObject root)
    {
        var bones = new Dictionary<HumanBodyBones, BodyBone>();
        void Bone(HumanBodyBones type, HumanBodyBones parent, float x, float y, float cy, float radius, float height, float mass, int axis = 1)
        {
            var go = Obj(bones.TryGetValue(parent, out var up) ? up.gameObject : root, type.ToString());
            go.layer = boneLayer;
            go.transform.position = new Vector3(x, y, 0f);
            var body = go.AddComponent<Rigidbody>();
            body.mass = mass;
            body.isKinematic = true;
            var shape = go.AddComponent<CapsuleCollider>();
            shape.center = axis == 2 ? new Vector3(0f, cy, 0.06f) : new Vector3(0f, cy, 0f);
            shape.radius = radius;
            shape.height = height;
            shape.direction = axis;
            shape.isTrigger = true;
            if (up != null) go.AddComponent<CharacterJoint>().connectedBody = up.body;
            var bone = go.AddComponent<BodyBone>();
            bone.boneType = type;
            bone.updateMode = UpdateMode.Fixed;
            bones[type] = bone;
        }
        Bone(Hips, Hips, 0f, 1f, 0f, 0.14f, 0.36f, 10f, 0);
        Bone(Spine, Hips, 0f, 1.12f, 0.08f, 0.12f, 0.3f, 6f);
        Bone(Chest, Spine, 0f, 1.28f, 0.08f, 0.14f, 0.36f, 8f, 0);
        Bone(UpperChest, Chest, 0f, 1.42f, 0.06f, 0.13f, 0.34f, 6f, 0);
        Bone(Head, UpperChest, 0f, 1.58f, 0.12f, 0.11f, 0.26f, 5f);
        foreach (var (side, x) in new[] { ("Left", -1f), ("Right", 1f) })
        {
            HumanBodyBones B(string part) => System.Enum.Parse<HumanBodyBones>(side + part);
            Bone(B("UpperArm"), UpperChest, 0.2f * x, 1.48f, -0.14f, 0.05f, 0.32f, 2f);
            Bone(B("LowerArm"), B("UpperArm"), 0.2f * x, 1.2f, -0.12f, 0.045f, 0.28f, 1.5f);
            Bone(B("Hand"), B("LowerArm"), 0.2f * x, 0.95f, -0.07f, 0.04f, 0.16f, 0.5f);
            Bone(B("UpperLeg"), Hips, 0.1f * x, 0.95f, -0.22f, 0.07f, 0.46f, 7f);
            Bone(B("LowerLeg"), B("UpperLeg"), 0.1f * x, 0.5f, -0.2f, 0.055f, 0.42f, 4f);
            Bone(B("Foot"), B("LowerLeg"), 0.1f * x, 0.08f, -0.02f, 0.04f, 0.22f, 1f, 2);
        }
        return bones;
    }

    static readonly HumanBodyBones[] pushList = { Hips, Spine, Chest, Head };

    // States (name, tag, length s, what follows): idle main 2 loop; punch/kick/attack_back attack 0.8/1/0.9 -> idle
    // (MakeHit at 0.3/0.45/0.35 s, hit_A/hit_B chain from 0.75); dive 0.8; top_right, hit_head, hit_body damage 0.5;
    // getup_back/front getup 1.5; reversal_A/B takedown 2 (AnimatedHit at 0.6, 1 and the takedownEnd one at 1.4 s;
    // the puncher falls into ragdoll at 1.9 s).
    static RuntimeAnimatorController NewController()
    {
        var c = new RuntimeAnimatorController { name = "Actor" };
        foreach (var p in new[] { "speed", "front_side", "_root_motion", "_root_rotation" }) c.parameters[p] = 0f;
        c.parameters["attackSpeed"] = c.parameters["recoverySpeed"] = 1f;
        var idle = State(c, "idle", 2f, "main", null);
        idle.transitions["hit_A"] = "punch";
        idle.transitions["hit_B"] = "kick";
        Attack(c, "punch", 0.8f, 0.3f, RightHand, "hit_head", new Vector3(0f, 0f, 1f), 30f, 1.4f);
        Attack(c, "kick", 1f, 0.45f, RightFoot, "hit_body", new Vector3(0f, 0.3f, 1f), 50f, 0.9f);
        Attack(c, "attack_back", 0.9f, 0.35f, LeftHand, "hit_head", new Vector3(0f, 0f, -1f), 30f, 1.4f, 180f);
        State(c, "dive", 0.8f, "dive").behaviours.Add(Asset<DiveState>("DiveState"));
        foreach (var hit in new[] { "top_right", "hit_head", "hit_body" }) State(c, hit, 0.5f, "damage");
        foreach (var getup in new[] { "getup_back", "getup_front" }) State(c, getup, 1.5f, "getup").speedParameter = "recoverySpeed";
        var blow = Data("takedown_hit", null, RightHand, null, new Vector3(0f, 0f, 1f), 20f, 1.2f);
        var end = Data("takedown_end", null, RightHand, null, new Vector3(0f, 0.5f, 1f), 60f, 1.2f);
        end.takedownEnd = true;
        State(c, "reversal_A", 2f, "takedown", "idle", Event("AnimatedHit", 0.6f, blow), Event("AnimatedHit", 1f, blow),
            Event("AnimatedHit", 1.4f, end)).behaviours.Add(Asset<TakedownState>("TakedownState"));
        State(c, "reversal_B", 2f, "takedown", "idle", Event("RagdollAfterAnimation", 1.9f, null))
            .behaviours.Add(Asset<TakedownState>("TakedownState"));
        return c;
    }

    // An attack state: AttackState with its AttackData, whose clip sends MakeHit; sped by attackSpeed; the next click
    // chains once the state reaches AttackState's next-move point.
    static void Attack(RuntimeAnimatorController c, string name, float length, float hitTime, HumanBodyBones bone,
        string reaction, Vector3 vector, float force, float height, float angle = 0f)
    {
        var state = State(c, name, length, "attack");
        var data = Data(name, state.clip, bone, reaction, vector, force, height);
        data.angleOffset = angle;
        state.clip.events = new[] { Event("MakeHit", hitTime, data) };
        var attack = Asset<AttackState>(name);
        attack.animationName = name;
        attack.attackData = data;
        state.behaviours.Add(attack);
        state.speedParameter = "attackSpeed";
        state.exitTime = attack.nextMove.timing;
        state.transitions["hit_A"] = "punch";
        state.transitions["hit_B"] = "kick";
    }

    static AttackData Data(string name, AnimationClip clip, HumanBodyBones bone, string reaction, Vector3 vector, float force, float height)
    {
        var data = Asset<AttackData>(name);
        data.hitAnimation = clip;
        data.attackingBone = bone;
        data.hitReaction = reaction;
        data.hitVector = data.hitDirection = vector;
        data.hitForce = force;
        data.hitHeight = height;
        data.distanceOffset = 0.9f;
        data.ragdollPushList = pushList;
        return data;
    }

    // A state whose blank clip of that length sends the events; its StateEnterEvent comes first, so an attacker is
    // listed on its target before AttackState reports the attack.
    static AnimatorState State(RuntimeAnimatorController c, string name, float length, string tag, string next = "idle",
        params AnimationEvent[] events)
    {
        var state = c.AddState(name, new AnimationClip { name = name, length = length, events = events }, tag, next);
        state.behaviours.Add(Asset<StateEnterEvent>("StateEnterEvent"));
        return state;
    }

    static AnimationEvent Event(string function, float time, Object data)
        => new AnimationEvent { functionName = function, time = time, objectReferenceParameter = data };
}
