using UnityEngine;

[CreateAssetMenu(fileName = "Semester", menuName = "Event/Semester")]
public class SemesterEventData : DemandEventData
{
    /// <summary>
    /// StartMonth, EndMonth and NotifyMonths have no defaults and are 0 until set.
    /// </summary>
    public int StartMonth;
    public int EndMonth;
    public int NotifyMonths;     // number of months before the semester starts that the user is notified about this event
}
