/*
 * Wins when the player's money reaches amount. The percent is money over amount and is not capped,
 * so 150 against 100 gives 1.5. amount is saved after the base fields.
 */
using UnityEngine;

[CreateAssetMenuAttribute(fileName = "MoneyVictoryCondition", menuName = "Victory Conditions/Money")]
public class MoneyVictoryCondition : VictoryCondition
{
    public int amount;

    public override (CheckResultType type, VictoryCondition cond, float percent) Check(Player player)
    {
        return (player.Money >= amount ? CheckResultType.Win : CheckResultType.None, this, (float)player.Money / (float)amount);
    }

    public override string GetCurrent(Player player)
    {
        return player.Money.ToString("N0");
    }

    public override string GetTarget()
    {
        return amount.ToString("N0");
    }

    public override (int playerIndex, string value) GetBestOpponent(Player[] players)
    {
        // Picks the AI player with the most money, keeping the first on ties. With no AI players
        // it returns -1 and long.MinValue as text.
        long best = long.MinValue;
        int bestIndex = -1;
        for (int i = 0; i < players.Length; i++)
        {
            if (players[i].IsAi)
            {
                long nw = players[i].Money;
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
        serializer.Serialize(ref amount);
    }
}
