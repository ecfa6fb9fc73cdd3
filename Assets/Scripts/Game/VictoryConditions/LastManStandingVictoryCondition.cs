/*
 * Wins once exactly one player in World.Instance.Players is still playing, with percent 1, and
 * gives None with 0 otherwise. The result ignores the player passed in, so every caller gets Win
 * at that point. Progress shows the other players left against a target of 0, no opponent is
 * ranked, and only the base fields are saved.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "LastManStandingVictoryCondition", menuName = "Victory Conditions/Last Man Standing")]
public class LastManStandingVictoryCondition : VictoryCondition
{
    private int PlayersLeft()
    {
        int count = 0;
        foreach (var p in World.Instance.Players)
            if (p.IsPlaying)
                count++;
        return count;
    }

    public override (CheckResultType type, VictoryCondition cond, float percent) Check(Player player)
    {
        return (PlayersLeft() == 1 ? CheckResultType.Win : CheckResultType.None, this, PlayersLeft() == 1 ? 1f : 0f);
    }

    public override string GetCurrent(Player player)
    {
        return (PlayersLeft() - 1).ToString();
    }

    public override string GetTarget()
    {
        return "0";
    }

    public override (int playerIndex, string value) GetBestOpponent(Player[] players)
    {
        return (-1, "");
    }

    public override void Serialize(Serializer serializer)
    {
        base.Serialize(serializer);
    }
}
