using UnityEngine;

/// <summary>
/// On the "Notification" text: hides it 3 s after it was shown. Setting startViewingTime again
/// restarts the 3 s, which is how a repeated hit keeps the notice up.
/// </summary>
public class NotificationControl : MonoBehaviour
{
    public float startViewingTime;//Время появления уведомления

    private void OnEnable()
    {
        startViewingTime = Time.time;
    }

    private void Update()
    {
        if (Time.time - startViewingTime >= 3f)
        {
            gameObject.SetActive(false);
        }
    }
}
