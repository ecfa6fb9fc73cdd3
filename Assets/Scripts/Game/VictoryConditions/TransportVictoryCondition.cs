/*
 * Sums the passengers or cargo transported in the categories switched on and wins when the sum
 * reaches amount. The percent is the uncapped ratio of the sum to amount. GetBestOpponent ranks AI
 * players by the same sum.
 */
using UnityEngine;

[CreateAssetMenuAttribute(fileName = "TransportVictoryCondition", menuName = "Victory Conditions/Transport")]
public class TransportVictoryCondition : VictoryCondition
{
    public long amount;
    public bool poor, rich, cargo;

    private long CurrentValue(Player player)
    {
        // With poor and cargo on, 300 poor, 200 rich and 50 cargo transported give 350; with no
        // flag on the sum is 0.
        long am = 0L;
        if (poor) am += player.TransportedPoor;
        if (rich) am += player.TransportedRich;
        if (cargo) am += player.TransportedCargo;
        return am;
    }

    public override (CheckResultType type, VictoryCondition cond, float percent) Check(Player player)
    {
        long value = CurrentValue(player);
        return (value >= amount ? CheckResultType.Win : CheckResultType.None, this, (float)value / (float)amount);
    }

    public override string GetCurrent(Player player)
    {
        return CurrentValue(player).ToString("N0");
    }

    public override string GetTarget()
    {
        return amount.ToString("N0");
    }

    public override (int playerIndex, string value) GetBestOpponent(Player[] players)
    {
        // Ties keep the first AI player. With no AI players the result is -1 and long.MinValue as
        // text.
        long best = long.MinValue;
        int bestIndex = -1;
        for (int i = 0; i < players.Length; i++)
        {
            if (players[i].IsAi)
            {
                long nw = CurrentValue(players[i]);
                if (nw > best)
                {
                    best = nw;
                    bestIndex = i;
                }
            }
        }
        return (bestIndex, best.ToString());
    }

    public override void Serialize(Serializer serializer)
    {
        base.Serialize(serializer);
        // These fields follow the base ones in a fixed order, which loading must read back the
        // same way.
        serializer.Serialize(ref amount);
        serializer.Serialize(ref poor);
        serializer.Serialize(ref rich);
        serializer.Serialize(ref cargo);
    }
}
