/*
 * Event settings for crashes of one travel type: daily chance, a damage-based chance, duration and
 * protection period in days.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "VehicleCrash", menuName = "Event/Vehicle Crash")]
public class VehicleCrashEventData : BaseEventData
{
    public float ChancePerDay;
    public float ChanceFromDamage;
    public TravelType TravelType;

    public int DurationDays;
    public int ProtectionPeriodDays;
}
