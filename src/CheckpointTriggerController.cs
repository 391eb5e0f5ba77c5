using UnityEngine;

/// <summary>
/// On each star of the start guide. The drone flying through adds one to the mission's collected
/// stars and hides the star, so each star counts once.
/// </summary>
public class CheckpointTriggerController : MonoBehaviour
{
    [SerializeField] private MissionStartGuide mission;

    private void OnTriggerEnter(Collider other)
    {
        // Only the drone's colliders have an attached Rigidbody.
        if (other.attachedRigidbody != null)
        {
            mission.collectedCheckpoints++;
            gameObject.SetActive(false);
        }
    }
}
