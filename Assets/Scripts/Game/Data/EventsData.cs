/*
 * Asset holding every configured event, one array per event type, plus a reflection-based mapping
 * between an event asset and a (field name, array index) pair. GetNameIndex produces the pair and
 * GetEventData turns it back into the asset, so the two round-trip while the arrays stay
 * unchanged.
 */
using System.Reflection;
using UnityEngine;

[CreateAssetMenu(fileName ="Events", menuName ="Event/Events")]
public class EventsData : ScriptableObject
{
    public HolidaysEventData[] Holidays;
    public SemesterEventData[] Semester;
    public SportEventData[] Sport;
    public ConcertEventData[] Concert;
    public VehicleCrashEventData[] VehicleCrash;
    public VehicleDamageEventData[] VehicleDamage;
    public RoadClosureEventData[] RoadClosure;
    public RoadRepairEventData[] RoadRepair;
    public RiotEventData[] Riot;
    public NaturalDisasterEventData[] NaturalDisaster;
    public NewRegulationsEventData[] NewRegulations;
    public DiseaseEventData[] Diseases;
    public FuelPriceChangeEventData[] FuelPriceChanges;
    public ClosedAirportEventData[] ClosedAirports;
    public FireEventData[] Fires;

    /// <summary>
    /// Scans each public field's array and returns the first match, or an empty name with -1 if the
    /// asset is absent. Reflection does not guarantee field order, so an asset listed in two arrays
    /// may be reported under either.
    /// </summary>
    public (string, int) GetNameIndex(BaseEventData data)
    {
        FieldInfo[] fieldInfos = typeof(EventsData).GetFields();
        foreach(var info in fieldInfos)
        {
            // The cast works for every field because each is an array of a BaseEventData subtype,
            // and arrays convert covariantly.
            BaseEventData[] dataArray = (BaseEventData[])info.GetValue(this);
            for(int i=0;i<dataArray.Length;i++)
            {
                if(dataArray[i]==data)
                {
                    return (info.Name, i);
                }
            }
        }
        return ("", -1);
    }

    /// <summary>
    /// Returns the element at index in the field with that name, or null for an unknown name; an
    /// out-of-range index throws.
    /// </summary>
    public BaseEventData GetEventData(string name, int index)
    {
        FieldInfo[] fieldInfos = typeof(EventsData).GetFields();

        foreach(var info in fieldInfos)
        {
            if(info.Name==name)
            {
                return ((BaseEventData[])info.GetValue(this))[index];
            }
        }

        return null;
    }
}
