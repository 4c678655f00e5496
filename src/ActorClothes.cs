/*
 * Dresses an actor by cloning clothing prefabs under it and rebinding each clone's skinned mesh to
 * the actor's own bones, looked up by name in a map built once in Awake. Worn items sit in the
 * clothes array, indexed by the integer value of their slot, and filling a taken slot first
 * removes what is there. Drop items register themselves here, and damage on a bone detaches the
 * pieces on that bone or its child and flings them off.
 */
using System.Collections.Generic;
using ELRITRA;
using ELRITRA.Extensions;
using UnityEngine;

public class ActorClothes : ActorComponent
{
    public Transform skeletonRoot;
    public EquippedCloth[] clothes;
    /// <summary>
    /// Maps the name of every transform under skeletonRoot, root included, to that transform; names
    /// must be unique, since Add throws on a repeated key.
    /// </summary>
    Dictionary<string,Transform> skeleton = new Dictionary<string, Transform>();
    /// <summary>
    /// Holds the detachable pieces still on the actor; a dropped piece is removed, so it drops only
    /// once.
    /// </summary>
    List<ClothDropItem> dropItems = new List<ClothDropItem>();

    ClothingReference clothingReference; 

    private void Awake()
    {
        Transform[] bones = skeletonRoot.GetComponentsInChildren<Transform>();

        for (int i = 0; i < bones.Length; i++)
        {
            skeleton.Add(bones[i].name, bones[i]);
        }
        actor.anim.animator.enabled = false;
    }

    void Start()
    {
        actor.anim.animator.enabled = true;    
    }

    public void AddDropItem(ClothDropItem item)
    {
        if(!dropItems.Contains(item))
        {
            dropItems.Add(item);
        }
    }

    public void RemoveDropItem(ClothDropItem item)
    {
        if(dropItems.Contains(item))
        {
            dropItems.Remove(item);
        }
    }

    public override void OnDamaged(DamageData damage)
    {
        base.OnDamaged(damage);

        if(damage.hitBone == null)
        {
            return;
        }

        // Walks backwards so that RemoveAt does not shift entries that are still to be checked.
        for (int i = dropItems.Count-1; i >= 0; i--)
        {
            // Matches pieces parented to the hit bone itself, or to a direct child of it.
            if(dropItems[i].transform.parent == damage.hitBone.transform || dropItems[i].transform.parent.parent == damage.hitBone.transform)
            {
                dropItems[i].Drop();
                // With a unit direction this launches the piece at 5 units per second along the
                // hit, spinning about the axis across the hit and the actor's up.
                dropItems[i].body.linearVelocity = damage.direction * 5;
                dropItems[i].body.angularVelocity = Vector3.Cross(damage.direction, transform.up) * 30;
                dropItems.RemoveAt(i);
            }
        }
    }

    public void ChangeClothes(ClothingData item)
    {
        ClothingSlot slot = item.reference.slot;

        // if wearing something already, remove it
        if (clothes[(int)slot].obj != null)
        {
            RemoveClothes(slot);
        }

        SkinnedMeshRenderer original = item.reference.prefab.GetComponent<SkinnedMeshRenderer>();
        GameObject clone = Instantiate(item.reference.prefab, transform.position, transform.rotation, transform);
        SkinnedMeshRenderer sk = clone.GetComponent<SkinnedMeshRenderer>();

        // Sized from the clone but filled by index from the prefab's list, which matches because
        // the clone comes from that prefab; bones with no same-named match on the actor stay null.
        Transform[] bones = new Transform[sk.bones.Length];

        for (int i = 0; i < original.bones.Length; i++)
        {
            if(skeleton.ContainsKey(original.bones[i].name))
            {
                bones[i] = skeleton[original.bones[i].name];
            }
        }

        sk.bones = bones;

        if(item.materialOverride != null && item.materialOverride.Length > 0)
        {
            sk.sharedMaterials = item.materialOverride;
        }

        if (skeleton.ContainsKey(original.rootBone.name))
        {
            sk.rootBone = skeleton[original.rootBone.name];            
        }

        clothes[(int)slot].item = item;
        clothes[(int)slot].obj = clone;

        // Playables don't recompute skinned mesh positions after updates
        actor.anim.animator.enabled = false;
        actor.anim.animator.enabled = true;
    }

    public void RemoveClothes(ClothingSlot slot, bool replaceWithBase = false)
    {
        if(clothes[(int)slot].obj == null)
        {
            return;
        }
        
        // already wearing something, removed it
        if (Application.isPlaying)
        {
            Destroy(clothes[(int)slot].obj);
        }
        else
        {
            // Destroy cannot be used outside play mode, so edit-time removal destroys the object
            // at once.
            DestroyImmediate(clothes[(int)slot].obj);
        }
        clothes[(int)slot].item = null;        
        clothes[(int)slot].obj = null;

        if(replaceWithBase)
        {
            // ChangeClothes calls RemoveClothes without replaceWithBase, so this call does not
            // recurse.
            ChangeClothes(ClothingManager.GetBaseItem(slot));
        }
    }
}

[System.Serializable]
public class EquippedCloth
{
    public ClothingData item;
    public GameObject obj;
}
