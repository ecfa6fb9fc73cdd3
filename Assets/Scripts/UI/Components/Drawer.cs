/*
 * Slides a RectTransform vertically between its position at Start and a point one rect height away
 * (below it when Direction is 1), taking 0.25 s for a full travel, and deactivates the GameObject
 * once fully closed.
 */
using UnityEngine;

public class Drawer : MonoBehaviour
{
    private const float Speed = 4;
    [SerializeField]
    private float Direction = 1;

    public bool IsOpen { get; private set; }

    private float animState;
    private float closeY;
    private float openY;

    private void Start()
    {
        RectTransform t = transform as RectTransform;
        closeY = t.localPosition.y;
        openY = closeY - Direction * t.rect.height;
    }

    private void Update()
    {
        float direction = IsOpen ? 1 : -1;
        float newState = Mathf.Clamp(animState + (Time.deltaTime * Speed * direction), 0, 1);
        if (newState != animState)
        {
            animState = newState;
            var t = transform.localPosition;
            t.y = openY * animState + closeY * (1 - animState);
            transform.localPosition = t;
        }
        else if (!IsOpen)
        {
            // Reached when closing and animState is already 0, so a drawer that starts active and
            // closed hides on its first Update; Update stops while inactive, so the object must be
            // reactivated for Change(true) to take effect.
            gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Opens or closes the drawer
    /// </summary>
    public void Change(bool open)
    {
        IsOpen = open;
    }
}
