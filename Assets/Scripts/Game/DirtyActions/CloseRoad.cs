/*
 * Close-road dirty action asset: price, chance, description, icon, texts, a min and max time in
 * game days, and a referenced road closure event.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "CloseRoad", menuName = "Dirty Actions/Close Road")]
public class CloseRoad : BaseDirtyAction
{
    public int Price = 1000;
    public float Chance = 0.4f;
    public string Description;
    public Sprite Icon;
    public string SuccessText;
    public string FailureText;
    public float MinTimeGameDays = 4;
    public float MaxTimeGameDays = 4;
    public RoadClosureEventData eventData;
}
