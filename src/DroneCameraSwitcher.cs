using UnityEngine;

/// <summary>
/// Управление камерами: оператор (G) и смена ракурсов дрона (V).
/// </summary>
internal sealed class DroneCameraSwitcher
{
    private readonly GameObject[] cameras;     // [дрон×N, оператор] — оператор последний
    private readonly int observerIndex;
    private int returnCamera;                  // куда вернуться с наблюдателя

    /// <summary>
    /// The array is used in place, not copied. Its last slot is overwritten with the operator
    /// camera when one is found, and the search includes inactive objects.
    /// </summary>
    internal DroneCameraSwitcher(GameObject[] cameras)
    {
        this.cameras = cameras;
        observerIndex = cameras.Length - 1;

        // Камера оператора занимает последний слот и изначально выключена.
        PlayerController observer = Object.FindObjectOfType<PlayerController>(true);
        if (observer != null)
        {
            cameras[observerIndex] = observer.gameObject;
            observer.gameObject.SetActive(false);
        }
    }

    /// <summary>Горячие клавиши камер. Пауза (Time.timeScale == 0) блокирует ввод.</summary>
    internal void HandleInput(ref int activeCamera)
    {
        if (Time.timeScale == 0f) return;

        if (Input.GetKeyDown(KeyCode.G))
            activeCamera = ToggleObserver(activeCamera);
        else if (Input.GetKeyDown(KeyCode.V))
            activeCamera = CycleDroneCamera(activeCamera);
    }

    /// <summary>G: вход наблюдателя запоминает текущий ракурс, повторное
    /// нажатие — возврат к нему.</summary>
    internal int ToggleObserver(int activeCamera)
    {
        // Without an operator camera the slot may stay null, and G does nothing.
        if (cameras[observerIndex] == null) return activeCamera;
        if (activeCamera == observerIndex) return Switch(activeCamera, returnCamera);

        // returnCamera starts at 0 and is overwritten on each entry to the observer.
        returnCamera = activeCamera;
        return Switch(activeCamera, observerIndex);
    }

    /// <summary>V: циклический перебор ракурсов дрона, наблюдатель не затрагивается.</summary>
    internal int CycleDroneCamera(int activeCamera)
    {
        if (activeCamera == observerIndex) return activeCamera;
        // Wraps over drone views only. With four slots observerIndex is 3, so view 2 goes to 0.
        return Switch(activeCamera, (activeCamera + 1) % observerIndex);
    }

    /// <summary>
    /// current must be the camera that is actually active, since only it is turned off.
    /// </summary>
    private int Switch(int current, int next)
    {
        cameras[current].SetActive(false);
        cameras[next].SetActive(true);
        return next;
    }
}
