/*
 * Handles collisions of the Muha drone with anything not tagged Checkpoint. Slow contacts at speed
 * 0.2 or less, with no fire shown, show a collision penalty notification. Faster hits disarm the
 * drone, mute its audio and show the fire and failure text. The notification and failure text
 * objects are taken from the drone controller in Start.
 */
using UnityEngine;
using UnityEngine.UI;

public class CollisionDetectMuha : MonoBehaviour
{
    [SerializeField] GameObject drone;
    [SerializeField] GameObject notification;
    [SerializeField] GameObject fire;
    [SerializeField] GameObject failedText; 
    float lastTriggerTime;
    void Start()
    {
        notification = drone.GetComponent<DroneControllerMuha>().notification;
        failedText = drone.GetComponent<DroneControllerMuha>().failedText;
    }

    private void OnTriggerEnter(Collider other)
    {
            if (other.tag != "Checkpoint")
            {            
                if (drone.GetComponent<Rigidbody>().velocity.magnitude <= 0.2f & !fire.activeSelf)
                {
                    // A repeated hit while the same notice is already showing only resets its
                    // startViewingTime to now instead of restarting it.
                    if (notification.GetComponent<Text>().text != "Столкновение\n-100exp" | !notification.activeSelf)
                    {
                        notification.SetActive(false);
                        notification.GetComponent<Text>().text = "Столкновение\n-100exp";
                        notification.SetActive(true);
                    }
                    else
                    {
                        notification.GetComponent<NotificationControl>().startViewingTime = Time.time;
                    }
                }
                else if (drone.GetComponent<Rigidbody>().velocity.magnitude > 0.2f)
                {
                    drone.GetComponent<DroneControllerMuha>().isArm = false;
                    drone.GetComponent<AudioSource>().enabled = false;
                    fire.SetActive(true);
                    failedText.SetActive(true);
                }
            }         
    }
}
