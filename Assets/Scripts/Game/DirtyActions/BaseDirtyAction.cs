/*
 * Base asset type for dirty actions, holding only the unlockMission number.
 */
using UnityEngine;

public class BaseDirtyAction : ScriptableObject
{
    public int unlockMission = 0;
}
