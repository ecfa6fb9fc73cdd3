/*
 * Counts the player's vehicles in the categories switched on and wins once that number reaches
 * count, with the uncapped ratio as percent. A vehicle's category comes from its TravelType and
 * from whether its VehicleType is cargo, which gives six flags. GetBestOpponent ranks AI players
 * by the same count.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "VehicleCountVictoryCondition", menuName = "Victory Conditions/Vehicle Count")]
public class VehicleCountVictoryCondition : VictoryCondition
{
    public int count;
    public bool busses, trucks, passengerTrain, cargoTrain, passengerPlane, cargoPlane;

    private int VehicleCount(Player player)
    {
        // A vehicle adds 1 only when the flag for its category is set, and travel types other than
        // Road, Rail and Air add nothing. With busses and cargoTrain on, two buses, a truck and a
        // cargo train count 3.
        int seatCount = 0;
        foreach (Vehicle v in player.Vehicles)
        {
            switch (v.TravelType)
            {
                case TravelType.Road:
                    if (v.VehicleType.Cargo)
                        seatCount += trucks ? 1 : 0;
                    else
                        seatCount += busses ? 1 : 0;
                    break;
                case TravelType.Rail:
                    if (v.VehicleType.Cargo)
                        seatCount += cargoTrain ? 1 : 0;
                    else
                        seatCount += passengerTrain ? 1 : 0;
                    break;
                case TravelType.Air:
                    if (v.VehicleType.Cargo)
                        seatCount += cargoPlane ? 1 : 0;
                    else
                        seatCount += passengerPlane ? 1 : 0;
                    break;
            }
        }
        return seatCount;
    }

    public override (CheckResultType type, VictoryCondition cond, float percent) Check(Player player)
    {
        int value = VehicleCount(player);
        // With count 10 and 4 matching vehicles the percent is 0.4.
        return (value >= count ? CheckResultType.Win : CheckResultType.None, this, (float)value / (float)count);
    }

    public override string GetCurrent(Player player)
    {
        return VehicleCount(player).ToString("N0");
    }

    public override string GetTarget()
    {
        return count.ToString("N0");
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
                long nw = VehicleCount(players[i]);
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
        // count and the six flags follow the base fields in this order, which saving and loading
        // must share.
        serializer.Serialize(ref count);
        serializer.Serialize(ref busses);
        serializer.Serialize(ref trucks);
        serializer.Serialize(ref passengerTrain);
        serializer.Serialize(ref cargoTrain);
        serializer.Serialize(ref passengerPlane);
        serializer.Serialize(ref cargoPlane);
    }
}
