/*
 * Damage-depot dirty action asset: price, chance, a disabled time in game seconds, icon, texts,
 * and a min and max time in game days.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "DamageDepot", menuName = "Dirty Actions/Damage Depot")]
public class DamageDepot : BaseDirtyAction
{
    public int Price = 1000;
    public float Chance = 0.5f;
    public int DisabledTimeGameSec = 60;
    public Sprite Icon;
    public string SuccessText;
    public string FailureText;
    public float MinTimeGameDays = 4;
    public float MaxTimeGameDays = 4;
}
