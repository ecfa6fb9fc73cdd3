/*
 * Abstract asset type for a game goal: each subclass checks one player, formats current and target
 * progress, and ranks AI opponents. Serialize saves the shared fields, and each subclass calls it
 * before adding its own.
 */
using UnityEngine;

public abstract class VictoryCondition : ScriptableObject
{
    public string itemGoalName;
    public string iconName;

    /// <summary>
    /// Check returns None while the goal is undecided and Win or Loss once it is decided.
    /// </summary>
    public enum CheckResultType { None, Loss, Win }

    public abstract (CheckResultType type, VictoryCondition cond, float percent) Check(Player player);
    public abstract string GetCurrent(Player player);
    public abstract string GetTarget();
    public abstract (int playerIndex, string value) GetBestOpponent(Player[] players);

    public string targetText = "Goal {current}/{target}";
    public bool allPlayers = true;

    public virtual void Serialize(Serializer serializer)
    {
        // These four fields are written before any subclass field, in this order.
        serializer.Serialize(ref itemGoalName);
        serializer.Serialize(ref iconName);
        serializer.Serialize(ref targetText);
        serializer.Serialize(ref allPlayers);
    }
}
