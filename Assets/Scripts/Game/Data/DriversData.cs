/*
 * Create-menu asset extending BaseEventData with driver tuning values: salary demand bounds and
 * change, a neutral mood range, strike chance, duration and payoff, and two month periods.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Drivers", menuName = "Drivers")]
public class DriversData : BaseEventData
{
    public int MinSalaryDemand;
    public int MaxSalaryDemand;
    public int MaxSalaryDemandChange;

    public int NeutralMoodRange;

    public float StrikeChanceFactor;
    public int MinStrikeDurationDays;
    public int MaxStrikeDurationDays;

    public float StrikePayoff;

    public int ChangePeriodMonths = 6;
    public int ProtectionPeriodMonths = 1;
}
