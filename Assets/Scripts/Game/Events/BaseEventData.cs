/*
 * Base asset for events: title, detail text, icon, critical and neutral flags, unlock mission,
 * disabled months.
 */
using UnityEngine;

public class BaseEventData : ScriptableObject
{
    public string Title;
    public string TextDetail;
    public Sprite Icon;
    public bool critical;
    public bool neutral;
    public int unlockMission = 0;
    public int disabledMonths = 0;
}
