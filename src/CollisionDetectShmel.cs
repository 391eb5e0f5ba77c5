/*
 * Shows a collision warning or ends the flight when something other than a checkpoint enters this
 * trigger, depending on how fast the drone is moving. A slow contact with no fire showing only
 * brings up the collision notification. A faster one disarms the drone, silences its audio, and
 * shows the fire and failure text.
 */
using UnityEngine;
using UnityEngine.UI;

public class CollisionDetectShmel : MonoBehaviour
{
    [SerializeField]
    private GameObject drone;//Обьект с нашим дроном. Для обмена инфой с ним
    [SerializeField]
    private GameObject notification;//Уведомление в игре
    [SerializeField]
    private GameObject fire;//Обьект огня
    [SerializeField]
    private GameObject failedText;//Текст уведомляющий о сбитии

    private float lastTriggerTime;// Последний запуск тригера

    // Start is called before the first frame update
    void Start()
    {
        // At startup the inspector values of notification and failedText are replaced by the
        // objects held on the drone's DroneControllerShmel, so both scripts show the same UI.
        notification = drone.GetComponent<DroneControllerShmel>().notification;
        failedText = drone.GetComponent<DroneControllerShmel>().failedText;
    }

    private void OnTriggerEnter(Collider other)
    {
        if (other.tag != "Checkpoint")
        {
            // A speed of 0.2 or less counts as a bump. The & evaluates both sides. A slow contact
            // while fire is already active fits neither branch, so it does nothing.
            if (drone.GetComponent<Rigidbody>().velocity.magnitude <= 0.2f & !fire.activeSelf)
            {
                if (notification.GetComponent<Text>().text != "Столкновение\n-100exp" || !notification.activeSelf)
                {

                    notification.SetActive(false);
                    notification.GetComponent<Text>().text = "Столкновение\n-100exp";
                    notification.SetActive(true);

                }
                else
                {
                    // The same message is already showing, so startViewingTime is set again
                    // instead of re-activating the object.
                    notification.GetComponent<NotificationControl>().startViewingTime = Time.time;
                }
            }
            else if (drone.GetComponent<Rigidbody>().velocity.magnitude> 0.2f)
            {
                drone.GetComponent<DroneControllerShmel>().isArm = false;
                drone.GetComponent<AudioSource>().enabled = false;
                fire.SetActive(true);
                failedText.SetActive(true);
            }
        }
    }
}
