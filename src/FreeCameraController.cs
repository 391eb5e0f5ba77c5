/*
 * Provides a fly-through camera that the 3 key swaps in for the first camera in Camera.allCameras
 * and swaps back out on the next press. While it is active, the Horizontal and Vertical axes move
 * it in its own local plane, and mouse deltas add up into yaw and pitch.
 */
using UnityEngine;

public class FreeCameraController : MonoBehaviour
{
    [SerializeField] private float speed = 30.0f;
    [SerializeField] private float sens;
    /// <summary>
    /// These hold the accumulated mouse angles. rotY is negated into pitch, so moving the mouse up
    /// tilts the view up.
    /// </summary>
    [SerializeField] private float rotX, rotY;

    private Vector3 moveDirection = Vector3.zero;
    private Quaternion startRotation;
    private bool isActiveCamera = false;
    private GameObject lastCamera;

    void Start()
    {
        startRotation = transform.rotation;
        GetComponent<Camera>().fieldOfView = 60;
    }

    void Update()
    {
        if (isActiveCamera)
        {
            transform.Translate(new Vector3(Input.GetAxis("Horizontal") * Time.deltaTime * speed, 0, Input.GetAxis("Vertical") * Time.deltaTime * speed));

            rotX += Input.GetAxis("Mouse X") * sens;
            rotY += Input.GetAxis("Mouse Y") * sens;

            transform.eulerAngles = new Vector3(-rotY, rotX, 0);

            // Holding Shift sets speed to 90 and holding Alt sets it to 10. Releasing either key
            // restores 30, even if the other key is still held.
            if (Input.GetKeyDown(KeyCode.LeftShift))
            {
                speed = 90f;
            }

            if (Input.GetKeyUp(KeyCode.LeftShift))
            {
                speed = 30f;
            }

            if (Input.GetKeyDown(KeyCode.LeftAlt))
            {
                speed = 10f;
            }

            if (Input.GetKeyUp(KeyCode.LeftAlt))
            {
                speed = 30f;
            }
        }

        if (Input.GetKeyDown(KeyCode.Alpha3))
        {
            
            isActiveCamera = !isActiveCamera;
            
            if (isActiveCamera)
            {
                lastCamera = Camera.allCameras[0].gameObject;
                lastCamera.SetActive(false);
                GetComponent<Camera>().enabled = true;
            }
            else
            {
                lastCamera.SetActive(true);
                GetComponent<Camera>().enabled = false;
            }
        }
    }
}
