/*
 * Event settings for closures: daily chance, a rail flag, duration range in days and minimum
 * length.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "RoadClosure", menuName = "Event/Road Closure")]
public class RoadClosureEventData : BaseEventData
{
    public float ChancePerDay;
    public bool Rail;
    public int MinDurationDays;
    public int MaxDurationDays;
    public float MinLength;
}
