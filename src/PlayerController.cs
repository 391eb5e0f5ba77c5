using UnityEngine;

/// <summary>Marks the operator's camera object, which DroneCameraSwitcher finds for G.</summary>
public class PlayerController : MonoBehaviour
{
}
