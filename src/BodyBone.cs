/*
 * One ragdoll body part. While kinematic, it derives its own linear and angular velocity from
 * frame-to-frame transform changes, sampled in the update phase set by updateMode. Enabling
 * physics hands those velocities to its Rigidbody so it keeps its animated motion. Disabling
 * physics stores the bone's current pose, which ActorRagdoll uses to blend back into animation and
 * to score getup poses.
 */
using UnityEngine;

public class BodyBone : ActorComponent
{
    private Rigidbody m_parentBody;
    private Rigidbody m_body;
    private CapsuleCollider m_coll;
    private CharacterJoint m_joint;

    public Rigidbody parentBody { get { return m_parentBody ?? (m_parentBody = joint?.connectedBody); } }
    public Rigidbody body { get { return m_body ?? (m_body = GetComponent<Rigidbody>()); } }
    public CapsuleCollider coll { get { return m_coll ?? (m_coll = GetComponent<CapsuleCollider>()); } }
    public CharacterJoint joint { get { return m_joint ?? (m_joint = GetComponent<CharacterJoint>()); } }

    public HumanBodyBones boneType;

    /// <summary>
    /// Mirrors this bone's physics state; velocities are only sampled while it is true.
    /// </summary>
    private bool isKinematic;
    private Vector3 linearVelocity;
    private Vector3 angularVelocity;
    private float lastUpdateTime;
    private Vector3 lastPosition;
    private Quaternion lastRotation;

    private Vector3 lastRagdollPos;
    private Quaternion lastRagdollRotation;
    private Quaternion lastRagdollLocalRotation;

    private Vector3 originalPos;
    private Quaternion originalRotation;

    public Vector3 GetLinearVelocity()
    {
        return linearVelocity;
    }

    public Vector3 GetAngularVelocity()
    {
        return angularVelocity;
    }

    /// <summary>
    /// When should the bone velocity update?
    /// </summary>
    public UpdateMode updateMode;

    private void Awake()
    {
        SaveOrigPose();
    }

    private void Update()
    {
        if (updateMode == UpdateMode.Normal)
        {
            UpdateVelocity();
        }
    }

    private void FixedUpdate()
    {
        if (updateMode == UpdateMode.Fixed)
        {
            UpdateVelocity();
        }
    }

    private void LateUpdate()
    {
        if (updateMode == UpdateMode.Late)
        {
            UpdateVelocity();
        }
    }

    public void SaveOrigPose()
    {
        originalPos = transform.localPosition;
        originalRotation = transform.localRotation;
    }

    public void RestoreOrigPose()
    {
        transform.SetLocalPositionAndRotation(originalPos, originalRotation);
    }

    public void UpdateVelocity()
    {
        if (!isKinematic)
            return;

        // Time since the previous sample; ResetVelocities sets the baseline when physics is turned
        // off.
        float dt = Time.time - lastUpdateTime;
        lastUpdateTime = Time.time;

        linearVelocity = (transform.position - lastPosition) / dt;
        lastPosition = transform.position;

        Vector3 eulerVelocity = RotationDelta(lastRotation, transform.rotation).eulerAngles;
        // Euler angles come back in 0 to 360 and are mapped to -180 to 180, e.g. 350 becomes -10.
        for (int i = 0; i < 3; i++)  if (eulerVelocity[i] > 180) eulerVelocity[i] = eulerVelocity[i] - 360.0f;
        // The world rotation delta in degrees, as radians per second.
        angularVelocity = eulerVelocity * Mathf.Deg2Rad / dt;

        lastRotation = transform.rotation;
    }

    public void TogglePhysics(bool enable)
    {
        isKinematic = !enable;

        if (enable)
            EnablePhysics();
        else
            DisablePhysics();
    }

    private void EnablePhysics()
    {
        coll.isTrigger = false;
        body.isKinematic = false;
        // The body takes over the sampled motion instead of starting from rest.
        body.linearVelocity = linearVelocity;
        body.angularVelocity = angularVelocity;
        body.WakeUp();
    }

    private void DisablePhysics()
    {
        // While animated, the collider becomes a trigger.
        coll.isTrigger = true;
        body.isKinematic = true;

        // This pose is where BlendRagdollAnimation starts and what GetAnimDifference compares
        // against.
        lastRagdollPos = transform.position;
        lastRagdollRotation = transform.rotation;
        lastRagdollLocalRotation = transform.localRotation;

        ResetVelocities();
    }

    public void ResetVelocities()
    {
        linearVelocity = Vector3.zero;
        angularVelocity = Vector3.zero;

        lastUpdateTime = Time.time;
        lastPosition = transform.position;
        lastRotation = transform.rotation;
    }

    public void BlendRagdollAnimation(float blend)
    {
        // Bones without a joint blend their world position and rotation. Jointed bones blend only
        // local rotation and follow their parent for position.
        if (joint == null)
        {
            transform.position = Vector3.Lerp(lastRagdollPos, transform.position, blend);
            transform.rotation = Quaternion.Slerp(lastRagdollRotation, transform.rotation, blend);
            return;
        }

        transform.localRotation = Quaternion.Slerp(lastRagdollLocalRotation, transform.localRotation, blend);
    }

    /// <summary>
    /// Returns the angle in degrees between the current pose and the stored ragdoll pose, using
    /// local rotation for jointed bones.
    /// </summary>
    public float GetAnimDifference()
    {
        float score = 0;
        if (joint != null)
        {
            score += Quaternion.Angle(transform.localRotation, lastRagdollLocalRotation);
        }
        else
        {
            score += Quaternion.Angle(transform.rotation, lastRagdollRotation);
        }

        return score;
    }

    private Quaternion RotationDelta(Quaternion from, Quaternion to)
    {
        // Multiplying by the inverse of from gives the world-space rotation taken between two
        // samples.
        return to * Quaternion.Inverse(from);
    }
}
