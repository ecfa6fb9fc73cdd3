/*
 * Concert demand event asset adding daily chance and min and max duration and notification days.
 */
using UnityEngine;

[CreateAssetMenu(fileName="Concert", menuName="Event/Concert")]
public class ConcertEventData : DemandEventData
{
    public float ChancePerDay;
    public int MinDurationDays;
    public int MaxDurationDays;
    public int MinNotificationDays;
    public int MaxNotificationDays;
}
