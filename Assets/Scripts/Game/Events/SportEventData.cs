/*
 * Demand event settings: daily chance, plus day ranges for duration and for advance notification.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Sport", menuName = "Event/Sport")]
public class SportEventData : DemandEventData
{
    public float ChancePerDay;
    public int MinDurationDays;
    public int MaxDurationDays;
    public int MinNotificationDays;
    public int MaxNotificationDays;
}
