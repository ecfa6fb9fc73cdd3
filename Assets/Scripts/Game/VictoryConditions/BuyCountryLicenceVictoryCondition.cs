/*
 * Condition met when a player's UnlockedCountries count, less one, reaches count; every tally here
 * subtracts that one entry the same way.
 */
using UnityEngine;

[CreateAssetMenu( fileName = "BuyCountryLicenceVictoryCondition", menuName = "Victory Conditions/Buy Country Licence" )]
public class BuyCountryLicenceVictoryCondition : VictoryCondition
{
	public int count = 4;

	public override (CheckResultType, VictoryCondition, float) Check( Player player )
	{
		// Example: 5 unlocked countries with count 4 give 4, a Win with progress 1.0; 3 unlocked
		// give 2, None with 0.5.
		var countries = player.UnlockedCountries.Count - 1;
		return ( countries >= count ? CheckResultType.Win : CheckResultType.None, this, (float)countries / count );
	}

	public override string GetCurrent( Player player ) { return ( player.UnlockedCountries.Count - 1 ).ToString(); }
	public override string GetTarget() { return count.ToString(); }

	public override ( int, string ) GetBestOpponent( Player[] players )
	{
		var bestOpponentValue = -1;
		var bestOpponentId = -1;
		for ( int i = 0; i < players.Length; i++ )
		{
			if ( players[i].IsAi )
			{
				var opponentValue = players[i].UnlockedCountries.Count - 1;
				// Strict > keeps the earliest AI on a tie; an AI with an empty list scores -1 and
				// never beats the initial -1, so no AI gives (-1, "-1").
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
