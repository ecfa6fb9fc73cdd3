/*
 * Pulses the frame's x and y scale together between 0.9 and 1.1, leaving z unchanged.
 */
using UnityEngine;

public class TutorialFrame : MonoBehaviour
{
    private void Update()
    {
        Vector3 s = transform.localScale;
        s.x = 1f + Mathf.Sin(Time.time * 5f) * 0.1f;
        s.y = s.x;
        transform.localScale = s;
    }
}
