/*
 * Holidays demand event asset: start and end month, notify months, and tourism and winter tag
 * flags.
 */
using UnityEngine;

[CreateAssetMenu(fileName ="Holidays", menuName="Event/Holidays")]
public class HolidaysEventData : DemandEventData
{
    public int StartMonth;
    public int EndMonth;
    public int NotifyMonths;
    public bool tourismTag = true;
    public bool winterTag = true;
}
