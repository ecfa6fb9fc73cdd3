/*
 * Fire event asset: daily chance, min and max duration in days, and min and max radius.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Fire", menuName = "Event/Fire")]
public class FireEventData : BaseEventData
{
    public float ChancePerDay;
    public int MinDurationDays;
    public int MaxDurationDays;
    public float MinRadius;
    public float MaxRadius;
}
