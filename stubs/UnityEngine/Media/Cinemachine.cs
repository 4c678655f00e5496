// Stand-in for the Unity engine: the Cinemachine components the game uses; they keep values and record impulses.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Unity.Cinemachine
{
    public class CinemachineCamera : MonoBehaviour
    {
        public Transform Follow;
    }

    public class CinemachineThirdPersonFollow : MonoBehaviour
    {
        public Vector3 Damping;
    }

    [Serializable]
    public class CinemachineImpulseDefinition
    {
        public float AmplitudeGain = 1;
    }

    public class CinemachineImpulseSource : MonoBehaviour
    {
        public CinemachineImpulseDefinition ImpulseDefinition = new CinemachineImpulseDefinition();

        // Host-facing: each impulse generated, with the definition's gain at that moment.
        public readonly List<(Vector3 position, Vector3 velocity, float amplitudeGain)> impulses =
            new List<(Vector3, Vector3, float)>();

        public void GenerateImpulseAt(Vector3 position, Vector3 velocity) =>
            impulses.Add((position, velocity, ImpulseDefinition.AmplitudeGain));
    }

    public class CinemachineImpulseListener : MonoBehaviour
    {
        public float Gain = 1;
    }

    public class CinemachineExternalImpulseListener : MonoBehaviour
    {
        public float Gain = 1;
    }
}
