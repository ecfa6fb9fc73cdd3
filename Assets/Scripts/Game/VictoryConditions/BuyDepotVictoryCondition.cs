/*
 * Condition met when the player owns at least count depots, read from player.Depots.Count on each
 * call; progress is depots over count without clamping, so 2 of 4 gives None and 0.5.
 */
using UnityEngine;

[CreateAssetMenu( fileName = "BuyDepotVictoryCondition", menuName = "Victory Conditions/Buy Depot" )]
public class BuyDepotVictoryCondition : VictoryCondition
{
	public int count = 4;

	public override (CheckResultType, VictoryCondition, float) Check( Player player )
	{
		return ( player.Depots.Count >= count ? CheckResultType.Win : CheckResultType.None, this, (float)player.Depots.Count / count );
	}

	public override string GetCurrent( Player player ) { return player.Depots.Count.ToString(); }
	public override string GetTarget() { return count.ToString(); }

	public override ( int, string ) GetBestOpponent( Player[] players )
	{
		var bestOpponentValue = -1;
		var bestOpponentId = -1;
		for ( int i = 0; i < players.Length; i++ )
		{
			if ( players[i].IsAi )
			{
				var opponentValue = players[i].Depots.Count;
				// Strict > keeps the earliest AI among ties; starting at -1 lets an AI with zero
				// depots be picked, and with no AI the result is (-1, "-1").
				if ( opponentValue > bestOpponentValue )
				{
					bestOpponentValue = opponentValue;
					bestOpponentId = i;
				}
			}
		}

		return (bestOpponentId, bestOpponentValue.ToString());
	}

	public override void Serialize(Serializer serializer)
	{
		base.Serialize(serializer);
		serializer.Serialize( ref count );
	}
}
