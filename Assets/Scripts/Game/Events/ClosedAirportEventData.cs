/*
 * Closed-airport event asset: daily chance, plus min and max duration and notification days.
 */
using UnityEngine;

[CreateAssetMenu(fileName ="ClosedAirport", menuName ="Event/Closed Airport")]
public class ClosedAirportEventData : BaseEventData
{
    public float ChancePerDay;
    public int MinDurationDays;
    public int MaxDurationDays;
    public int MinNotificationDays;
    public int MaxNotificationDays;
}
