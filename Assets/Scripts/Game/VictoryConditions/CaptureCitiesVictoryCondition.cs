/*
 * Condition on captured cities: Win at targetCount or more, Loss when the count equals
 * World.Instance.GlobalModeRemovePlayersWithCaptureCount, otherwise None. Progress is captured
 * over targetCount in every branch, so 3 of 5 gives 0.6.
 */
using UnityEngine;

[CreateAssetMenu( fileName = "CaptureCitiesVictoryCondition", menuName = "Victory Conditions/Capture Cities" )]
public class CaptureCitiesVictoryCondition : VictoryCondition
{
	public int targetCount;

	public override (CheckResultType, VictoryCondition, float) Check( Player player )
	{
		// Win is tested first, so if the removal count is at or above targetCount, a player at
		// that count wins rather than loses.
		if ( player.CapturedCityCount >= targetCount )
		{
			return (CheckResultType.Win, this, player.CapturedCityCount / (float)targetCount);
		}
		else if ( player.CapturedCityCount == World.Instance.GlobalModeRemovePlayersWithCaptureCount )
		{
			return (CheckResultType.Loss, this, player.CapturedCityCount / (float)targetCount);
		}
		else
		{
			return (CheckResultType.None, this, player.CapturedCityCount / (float)targetCount);
		}
	}

	public override string GetCurrent( Player player ) { return player.CapturedCityCount.ToString(); }
	public override string GetTarget() { return targetCount.ToString(); }

	public override ( int, string ) GetBestOpponent( Player[] players )
	{
		var bestOpponentValue = -1;
		var bestOpponentId = -1;
		for ( int i = 0; i < players.Length; i++ )
		{
			if ( players[i].IsAi )
			{
				var opponentValue = players[i].CapturedCityCount;
				// Strict > keeps the first AI on a tie; with no AI the result is (-1, "-1").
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
		// targetCount is read or written only from serializer version 30 on; older data leaves the
		// field with its current value.
		if ( serializer.Version >= 30 )
		{
			serializer.Serialize( ref targetCount );
		}
	}
}
