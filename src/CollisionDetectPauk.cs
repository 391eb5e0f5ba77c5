/*
 * Reacts to the drone entering a pipe trigger by impact speed: at 0.2 m/s or less it shows or
 * prolongs a collision warning, and above that it wrecks the drone by disarming it, muting it and
 * showing fire and the failure text.
 */
using UnityEngine;
using UnityEngine.UI;
public class CollisionDetectPauk : MonoBehaviour
{
    [SerializeField] GameObject drone;
    [SerializeField] GameObject notification;
    [SerializeField] GameObject fire;
    [SerializeField] GameObject failedText;
    float lastTriggerTime;
    void Start()
    {
        // Both references are replaced by the ones held on the drone's DroneControllerPauk, so
        // inspector values here are overwritten.
        notification = drone.GetComponent<DroneControllerPauk>().notification;
        failedText = drone.GetComponent<DroneControllerPauk>().failedText;
    }

    void OnTriggerEnter(Collider other)//Столкновение с трубой
    {
        if (drone.GetComponent<Rigidbody>().velocity.magnitude <= 0.2f & !fire.activeSelf) //удар со скоростью меньше 0.2 м/c - предупреждение
        {
            // A different message or a hidden panel is restarted by toggling it off and on, while
            // the same visible warning only has its viewing start time reset.
            if (notification.GetComponent<Text>().text != "Столкновение\n-100exp" | notification.activeSelf == false)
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
        else if (drone.GetComponent<Rigidbody>().velocity.magnitude > 0.2f) //удар со скоростью больше 0.2 м/с - отправляем квадрокоптер в хлам
        {
            drone.GetComponent<DroneControllerPauk>().isArm = false;
            drone.GetComponent<AudioSource>().enabled = false;
            fire.SetActive(true);
            failedText.SetActive(true);
        }
    }
}
