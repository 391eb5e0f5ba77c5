/*
 * Handles collisions like the Muha version, but for the PaukBall controller and with no tag
 * filter, so every trigger counts. Contacts at speed 0.2 or less without fire show a collision
 * penalty notice, while faster ones disarm the drone, mute it and show the fire and failure text.
 */
using UnityEngine;
using UnityEngine.UI;

public class CollisionDetectPaukBall : MonoBehaviour
{
    [SerializeField] GameObject drone;
    [SerializeField] GameObject notification;
    [SerializeField] GameObject fire;
    [SerializeField] GameObject failedText;
    float lastTriggerTime;
    void Start()
    {
        notification = drone.GetComponent<DroneControllerPaukBall>().notification;
        failedText = drone.GetComponent<DroneControllerPaukBall>().failedText;
    }

    private void OnTriggerEnter(Collider other)
    {
            if (drone.GetComponent<Rigidbody>().velocity.magnitude <= 0.2f & !fire.activeSelf)
            {
                if (notification.GetComponent<Text>().text != "Столкновение\n-100exp" | !notification.activeSelf)
                {
                    // Toggling the object off and on restarts it with the new text. If the notice
                    // already shows this text, only startViewingTime is set to now.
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
                drone.GetComponent<DroneControllerPaukBall>().isArm = false;
                drone.GetComponent<AudioSource>().enabled = false;
                fire.SetActive(true);
                failedText.SetActive(true);
            }     
    }
}
