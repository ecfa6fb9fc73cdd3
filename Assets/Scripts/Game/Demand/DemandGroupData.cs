/*
 * Demand group asset linking three city-size settings and three distance requirement assets, with
 * comfort and speed weights and a default and a tutorial default price per km.
 */
using UnityEngine;


[CreateAssetMenu(fileName ="Group", menuName ="Demand/Group")]
public class DemandGroupData : ScriptableObject
{
    public DemandCityData SmallCity;
    public DemandCityData MediumCity;

    public DemandCityData LargeCity;

    public DemandDistanceRequirementsData ShortDistanceRequirements;

    public DemandDistanceRequirementsData MediumDistanceRequirements;

    public DemandDistanceRequirementsData LongDistanceRequirements;

    public float ComfortWeight = 0.2f;
    public float SpeedWeight = 0.2f;

    public float DefaultPricePerKm = 0.5f;
    public float TutorialDefaultPricePerKm = 0.4f;
}
