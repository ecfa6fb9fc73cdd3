/*
 * Victory condition met once a player has at least count vehicles with a manager assigned. Every
 * query recounts by scanning World.Instance.Vehicles, so results follow the current world and
 * nothing is cached.
 */
using UnityEngine;

[CreateAssetMenu( fileName = "AssignVehiclesToManagerVictoryCondition", menuName = "Victory Conditions/Assign Vehicles To Manager" )]
public class AssignVehiclesToManagerVictoryCondition : VictoryCondition
{
	public int count = 4;

	/// <summary>
	/// Counts vehicles owned by player whose Manager is set; the cost grows with the world's
	/// vehicle count.
	/// </summary>
	private int GetPlayerVehicleCount(Player player)
	{
		var sum = 0;
		foreach ( var vehicle in World.Instance.Vehicles )
			if ( vehicle.Player == player && vehicle.Manager != null )
				sum++;
		return sum;
	}

	public override (CheckResultType, VictoryCondition, float) Check( Player player )
	{
		var playerVehicleCount = GetPlayerVehicleCount( player );
		// Progress is managed vehicles over count and is not clamped: with count 4, three vehicles
		// give None and 0.75, five give Win and 1.25.
		return ( playerVehicleCount >= count ? CheckResultType.Win : CheckResultType.None, this, (float)playerVehicleCount / count );
	}

	public override string GetCurrent( Player player ) { return GetPlayerVehicleCount( player ).ToString(); }
	public override string GetTarget() { return count.ToString(); }

	public override ( int, string ) GetBestOpponent( Player[] players )
	{
		var bestOpponentValue = -1;
		var bestOpponentId = -1;
		for ( int i = 0; i < players.Length; i++ )
		{
			if ( players[i].IsAi )
			{
				var opponentValue = GetPlayerVehicleCount( players[i] );
				// With >=, a tie goes to the later AI in the array; starting at -1 lets the first
				// AI be taken even with zero vehicles.
				if ( opponentValue >= bestOpponentValue )
				{
					bestOpponentValue = opponentValue;
					bestOpponentId = i;
				}
			}
		}

		// With no AI players this returns (-1, "-1").
		return (bestOpponentId, bestOpponentValue.ToString());
	}

	public override void Serialize(Serializer serializer)
	{
		base.Serialize(serializer);
		serializer.Serialize( ref count );
	}
}
