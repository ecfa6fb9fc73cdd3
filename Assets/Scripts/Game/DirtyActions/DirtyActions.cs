/*
 * Asset grouping the four dirty action assets, with a reflection lookup between an action and its
 * field name. GetName returns the name or an empty string when nothing matches, and GetData maps a
 * name back to the asset or null.
 */
using System.Reflection;
using UnityEngine;

[CreateAssetMenu(fileName ="DirtyActions", menuName ="Dirty Actions/Dirty Actions")]
public class DirtyActions : ScriptableObject
{
    public DamageVehicle DamageVehicle;
    public CrashVehicle CrashVehicle;
    public DamageDepot DamageDepot;
    public CloseRoad CloseRoad;

    public string GetName(BaseDirtyAction dirtyAction)
    {
        FieldInfo[] fieldInfos = typeof(DirtyActions).GetFields();
        foreach(var info in fieldInfos)
        {
            // GetValue returns object, so this is a plain reference comparison rather than Unity's
            // overloaded equality.
            if(info.GetValue(this)==dirtyAction)
            {
                return info.Name;
            }
        }

        return "";
    }

    public BaseDirtyAction GetData(string name)
    {
        FieldInfo[] fieldInfos = typeof(DirtyActions).GetFields();
        foreach (var info in fieldInfos)
        {
            if (info.Name == name)
            {
                return (BaseDirtyAction)info.GetValue(this);
            }
        }
        return null;
    }
}
