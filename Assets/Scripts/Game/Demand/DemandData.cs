/*
 * Top-level demand settings asset: the SmallDistance and MediumDistance values and their global
 * counterparts, per-city-size tag count chance arrays, a poor-demand match chance, base income
 * change and duration bounds, demand size boundaries per group, and the Poor, Rich and Cargo group
 * assets.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Demand", menuName = "Demand/Demand")]
public class DemandData : ScriptableObject
{
    public int SmallDistance;
    public int MediumDistance;

    public int GlobalSmallDistance;
    public int GlobalMediumDistance;

    public float[] SmallCityTagCountChances;
    public float[] MediumCityTagCountChances;
    public float[] LargeCityTagCountChances;

    public float MatchPoorDemandChance;

    public float BaseIncomeChangeFactorMin = 0.05f;
    public float BaseIncomeChangeFactorMax = 0.3f;

    public int BaseIncomeDurationWeeksMin = 2;
    public int BaseIncomeDurationWeeksMax = 10;

    public float DemandSizeSmallMediumPoor = 20;
    public float DemandSizeMediumLargePoor = 80;
    public float DemandSizeSmallMediumRich = 20;
    public float DemandSizeMediumLargeRich = 80;
    public float DemandSizeSmallMediumCargo = 20;
    public float DemandSizeMediumLargeCargo = 80;

    public DemandGroupData Poor;
    public DemandGroupData Rich;
    public DemandGroupData Cargo;
}
