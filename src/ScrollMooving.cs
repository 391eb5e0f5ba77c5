/*
 * Moves its RectTransform vertically with the mouse wheel, 300 units per axis step, clamped
 * between 0 and maxy, and returns it to 0 on each enable.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScrollMooving : MonoBehaviour
{
    [SerializeField] float maxy;
    [SerializeField] float posy;

    private void OnEnable()
    {
        posy = 0;
    }

    private void Update()
    {
        posy -= Input.GetAxis("Mouse ScrollWheel")*300;
        if (posy <0)
            posy = 0;
        else if (posy > maxy)
            posy = maxy;
        GetComponent<RectTransform>().localPosition = new Vector3(0, Mathf.Clamp(posy, 0, maxy), 0);
    }
}
