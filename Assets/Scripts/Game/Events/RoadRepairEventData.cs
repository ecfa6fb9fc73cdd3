/*
 * Event settings for repairs: daily chance, rail flag, duration range in days, length range and a
 * maximum speed.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "RoadRepair", menuName = "Event/Road Repair")]
public class RoadRepairEventData : BaseEventData
{
    public float ChancePerDay;
    public bool Rail;
    public int MinDurationDays;
    public int MaxDurationDays;
    public float MinLength;
    public float MaxLength;
    public int MaxSpeed;
}
