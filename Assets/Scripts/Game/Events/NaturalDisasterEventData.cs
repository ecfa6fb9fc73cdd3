/*
 * Natural disaster demand event asset: daily chance, duration range in weeks, radius and new
 * demand count ranges, and dynamic demand settings for poor and rich demand.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "NaturalDisaster", menuName = "Event/Natural Disaster")]
public class NaturalDisasterEventData : DemandEventData
{
    public float ChancePerDay;
    public int MinDurationWeeks;
    public int MaxDurationWeeks;
    public float MinRadius;
    public float MaxRadius;
    public int MinNewDemandCount;
    public int MaxNewDemandCount;

    public DynamicDemandData poorDemand;
    public DynamicDemandData richDemand;
}
