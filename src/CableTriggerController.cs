/*
 * Tracks the drone's contact with cable triggers. Entering a Cable scores the landing by speed,
 * sets landExp and shows a notification, while stay and exit keep droneOnCable current.
 * CableMarker objects, and CableIce objects when antiIce is set, raise inspectedCable. Ice pieces
 * go into a three-slot buffer, and Update makes them fall and destroys them after five seconds.
 */
using UnityEngine;
using UnityEngine.UI;

public class CableTriggerController : MonoBehaviour
{
    public bool droneOnCable;
    [SerializeField] GameObject drone;
    [SerializeField] GameObject notification;
    [SerializeField] bool antiIce;
    public int landExp; 

    /// <summary>
    /// The newest ice piece sits in slot 0, and fallingTime holds the matching Time.time for each
    /// entry.
    /// </summary>
    GameObject[] fallingCable = new GameObject[3];  
    float[] fallingTime = new float[3];

    public byte inspectedCable = 0;

    void Start()
    {
        notification = GameObject.Find("Notification");
    }


    void Update()
    {
        if(antiIce)
        {
            for(int i = 0; i < 3; i++)
            {
                if (fallingCable[i] != null)
                {
                    fallingCable[i].transform.Rotate(-60 * Time.deltaTime, 0, 0);
                    fallingCable[i].transform.Translate(new Vector3(0, -6 * Time.deltaTime, 0));
                    // Destroyed entries compare equal to null under Unity's equality, so the check
                    // above skips them on later frames.
                    if (Time.time - fallingTime[i] >= 5)
                        Destroy(fallingCable[i]);
                }
            }      
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.tag == "Cable")
        {
            // The contact sound plays only on the first contact, because droneOnCable is set true
            // just below.
            if (!droneOnCable && drone.TryGetComponent(out DroneSound sound))
            {
                sound.CableContact();
            }

            droneOnCable = true;
            // Speed bands: 0.5 and above is a hard landing (80), 0.15 up to 0.5 is soft (140), and
            // below 0.15 is excellent (250). For example, a speed of 0.3 gives 140.
            if (drone.GetComponent<Rigidbody>().velocity.magnitude >= 0.5f)
            {
                notification.GetComponent<Text>().text = "Жёсткая посадка\n+80exp";
                landExp = 80;
                notification.SetActive(true);
            }
            else if (drone.GetComponent<Rigidbody>().velocity.magnitude < 0.5f & drone.GetComponent<Rigidbody>().velocity.magnitude >= 0.15f)
            {
                notification.GetComponent<Text>().text = "Мягкая посадка\n+140exp";
                landExp = 140;
                notification.SetActive(true);
            }
            else if (drone.GetComponent<Rigidbody>().velocity.magnitude < 0.15f)
            {
                notification.GetComponent<Text>().text = "Отличная посадка!\n+250exp";
                landExp = 250;
                notification.SetActive(true);
            };
        }
        if(other.gameObject.tag == "CableMarker")
        {
            other.gameObject.SetActive(false);
            inspectedCable++;
        }
        if(other.gameObject.tag == "CableIce" & antiIce)
        {
            Append(fallingCable, other.gameObject);
            inspectedCable++;
        }
    }
    private void OnTriggerStay(Collider other)
    {
        if (other.gameObject.CompareTag("Cable"))       
            droneOnCable = true;               
    }
    private void OnTriggerExit(Collider other)
    {
        if (other.gameObject.CompareTag("Cable"))
            droneOnCable = false;
    }

    void Append(GameObject[] array, GameObject element)
    {
        // Shifting pushes the oldest piece out, so it is destroyed at once rather than left in
        // place without animation.
        if (array[2] != null)
            Destroy(array[2]);

        array[2] = array[1];
        array[1] = array[0];
        array[0] = element;

        fallingTime[2] = fallingTime[1];
        fallingTime[1] = fallingTime[0];
        fallingTime[0] = Time.time;
    }
}
