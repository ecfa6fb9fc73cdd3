/*
 * Bobs a tutorial arrow up and down on a sine wave, 10 units either side of a centre, five radians
 * per second.
 */
using UnityEngine;

public class TutorialArrow : MonoBehaviour
{
    public bool DownwardsMovement;

    private float startPosition;

    private void Start()
    {
        if (DownwardsMovement)
        {
            // Downward arrows start 25 lower. With the -10 in Update they swing from 25 to 45
            // below the placed height, while upward arrows swing from 0 to 20 above it.
            startPosition = transform.localPosition.y - 25f;
        }
        else
        {
            startPosition = transform.localPosition.y;
        }
    }

    private void Update()
    {
        Vector3 p = transform.localPosition;
        if (DownwardsMovement)
        {
            p.y = startPosition - Mathf.Sin(Time.time * 5f) * 10f - 10f;
        }
        else
        {
            p.y = startPosition + Mathf.Sin(Time.time * 5f) * 10f + 10f;
        }
        transform.localPosition = p;
    }
}
