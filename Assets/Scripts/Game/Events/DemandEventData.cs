/*
 * Demand event base: flags disabling incoming and outgoing demand, separately for cargo, a country
 * quarantine flag, a maximum distance unbounded by default, and min and max incoming and outgoing
 * factors defaulting to 1.
 */
using UnityEngine;

public class DemandEventData : BaseEventData
{
    public bool DisableIncoming;
    public bool DisableOutgoing;
    public bool CargoDisableIncoming;
    public bool CargoDisableOutgoing;
    public bool CountryQuarantine;
    public float MaxDistance = float.MaxValue;
    public float MinIncomingFactor = 1;
    public float MaxIncomingFactor = 1;
    public float MinOutgoingFactor = 1;
    public float MaxOutgoingFactor = 1;
    public float CargoMinIncomingFactor = 1;
    public float CargoMaxIncomingFactor = 1;
    public float CargoMinOutgoingFactor = 1;
    public float CargoMaxOutgoingFactor = 1;
}
