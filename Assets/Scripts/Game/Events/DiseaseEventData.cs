/*
 * Disease demand event asset: daily chance, min and max duration in days, daily spread chance and
 * maximum spread distance.
 */
using UnityEngine;

[CreateAssetMenu(fileName="Disease", menuName="Event/Disease")]
public class DiseaseEventData : DemandEventData
{
    public float ChancePerDay;
    public int MinDurationDays;
    public int MaxDurationDays;
    public float SpreadChancePerDay;
    public float MaxSpreadDistance;
}
