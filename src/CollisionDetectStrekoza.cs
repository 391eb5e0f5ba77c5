/*
 * Reacts to the drone touching any trigger not tagged Checkpoint. A slow touch, at speed 0.2 or
 * less with no fire shown, posts or refreshes a collision penalty notice. A faster hit disarms the
 * drone, mutes it and shows the fire and failure text. Start copies the notification and failure
 * objects from the drone's DroneControllerStrekoza, so the drone must carry that component.
 */
using UnityEngine;
using UnityEngine.UI;

public class CollisionDetectStrekoza : MonoBehaviour
{
    [SerializeField]
    private GameObject drone;

    [SerializeField]
    private GameObject notification;

    [SerializeField]
    private GameObject fire;
    
    [SerializeField]
    private GameObject failedText;
    
    private float lastTriggerTime;

    void Start()
    {
        notification = drone.GetComponent<DroneControllerStrekoza>().notification;
        failedText = drone.GetComponent<DroneControllerStrekoza>().failedText;
    }

    private void OnTriggerEnter(Collider other)
    {
        if (other.tag != "Checkpoint") //Если игнорировать чекпоинты
        {
            // The single & evaluates both sides. When speed is 0.2 or less and the fire is already
            // shown, neither branch runs, so a crashed drone reacts only to faster contacts.
            if (drone.GetComponent<Rigidbody>().velocity.magnitude <= 0.2f & !fire.activeSelf)
            {
                // Hiding the notice before changing its text and showing it again re-activates the
                // object even if it was already visible.
                if(notification.GetComponent<Text>().text != "Столкновение\n-100exp" | !notification.activeSelf)
                {
                    notification.SetActive(false);
                    notification.GetComponent<Text>().text = "Столкновение\n-100exp";
                    notification.SetActive(true);
                } 
                else
                {
                    // The same message is already on screen, so only its viewing start time moves
                    // to now.
                    notification.GetComponent<NotificationControl>().startViewingTime = Time.time;
                }
            }
            else if (drone.GetComponent<Rigidbody>().velocity.magnitude > 0.2f)
            {
                drone.GetComponent<DroneControllerStrekoza>().isArm = false;
                drone.GetComponent<AudioSource>().enabled = false;
                fire.SetActive(true);

                failedText.SetActive(true);
            }
        }
    }
}
