/*
 * When this trigger touches an object tagged Cable, it shows a ball-installation notification
 * worth 350 exp, enables the ball's sphere collider and unparents the ball so it stays in the
 * world.
 */
using UnityEngine;
using UnityEngine.UI;

public class BallCableTriggerController : MonoBehaviour
{
    [SerializeField] GameObject ball;
    [SerializeField] GameObject notification;
    void Start()
    {
        notification = GameObject.Find("Notification");
    }

    private void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.tag == "Cable")
        {
            notification.GetComponent<Text>().text = "Установка шара\n+350exp";
            notification.SetActive(true);
            ball.GetComponent<SphereCollider>().enabled = true;
            ball.transform.SetParent(null);
        }
    }
}
