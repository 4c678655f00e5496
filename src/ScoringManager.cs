using UnityEngine;
using ELRITRA.Extensions;

/// <summary>
/// Has no members yet.
/// </summary>
public class ScoringManager : MonoBehaviour
{
}
