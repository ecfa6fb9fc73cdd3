/*
 * Wins when the player's net worth has fallen to amount or below, giving percent 1; otherwise
 * gives None with 0. amount is saved after the base fields.
 */
using UnityEngine;

[CreateAssetMenuAttribute(fileName = "LowNetworthVictoryCondition", menuName = "Victory Conditions/Low Networth")]
public class LowNetworthVictoryCondition : VictoryCondition
{
    public long amount;

    public override (CheckResultType type, VictoryCondition cond, float percent) Check(Player player)
    {
        return (player.NetWorth <= amount ? CheckResultType.Win : CheckResultType.None, this, player.NetWorth <= amount ? 1f : 0f);
    }

    public override string GetCurrent(Player player)
    {
        return player.NetWorth.ToString("N0");
    }

    public override string GetTarget()
    {
        return amount.ToString("N0");
    }

    public override (int playerIndex, string value) GetBestOpponent(Player[] players)
    {
        // Picks the AI player with the lowest net worth, keeping the first on ties. With no AI
        // players it returns -1 and long.MaxValue as text.
        long best = long.MaxValue;
        int bestIndex = -1;
        for (int i = 0; i < players.Length; i++)
        {
            if (players[i].IsAi)
            {
                long nw = players[i].NetWorth;
                if (nw < best)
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
        serializer.Serialize(ref amount);
    }
}
