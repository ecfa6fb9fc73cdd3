/*
 * Declares a player lost once their net worth is zero or below, or their money reaches minus one
 * million. It also reports the AI player closest to that loss, by lowest net worth.
 */
using UnityEngine;

[CreateAssetMenu( fileName = "BackruptcyVictoryCondition", menuName = "Victory Conditions/Backruptcy" )]
public class BackruptcyVictoryCondition : VictoryCondition
{
	public override (CheckResultType, VictoryCondition, float) Check( Player player )
	{
		// Either test alone causes the loss: net worth 500 with money of -1,000,000 still loses.
		var isLoss = player.NetWorth <= 0 || player.Money <= -1000000;
		return ( isLoss ? CheckResultType.Loss : CheckResultType.None, this, isLoss ? 1 : 0 );
	}

	public override string GetCurrent( Player player ) { return player.NetWorth.ToString("N0"); }
	public override string GetTarget() { return "0"; }

	public override ( int, string ) GetBestOpponent( Player[] players )
	{
		var bestOpponentValue = long.MaxValue;
		var bestOpponentId = -1;
		for ( int i = 0; i < players.Length; i++ )
		{
			if ( players[i].IsAi )
			{
				var opponentValue = players[i].NetWorth;
				// Strict less-than keeps the earlier index on ties. With no AI players, the result
				// stays -1 paired with long.MaxValue.
				if ( opponentValue < bestOpponentValue )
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
	}
}
