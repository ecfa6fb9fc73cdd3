/*
 * Demand event settings: daily chance, city size and capital filters, duration range in days.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Riot", menuName = "Event/Riot")]
public class RiotEventData : DemandEventData
{
    public float ChancePerDay;
    public int CitySize;
    public bool Capital;
    public int MinDurationDays;
    public int MaxDurationDays;
}
