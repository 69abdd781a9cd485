/*
 * Scrolls scrollContent upward once delay seconds have passed since each enable, raising the speed
 * by one unit per frame until it reaches speed and moving anchoredPosition.y by that speed times
 * frame time.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class AutoScrollUI : MonoBehaviour {
    public float speed = 100f;
    public RectTransform scrollContent;
    public float delay;

    float timeElapsed;
    float currentSpeed;

    Vector2 pos;

    void OnEnable () {
        timeElapsed = 0f;
        currentSpeed = 0f;
    }

    void Update () {

        if (timeElapsed >= delay) {
            if (currentSpeed < speed)
                currentSpeed++;

            //Auto scrolling
            pos = scrollContent.anchoredPosition;
            scrollContent.anchoredPosition = new Vector2 (pos.x, pos.y + (currentSpeed * Time.deltaTime));
        }

        timeElapsed += Time.deltaTime;
    }
}
