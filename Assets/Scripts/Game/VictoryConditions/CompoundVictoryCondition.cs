/*
 * Combines child victory conditions into one result, requiring either all of them or any of them.
 * Children whose allPlayers flag is off are skipped for AI players, so an AI is judged only on
 * children marked for all players. Serialization writes the child array, each child through the
 * serializer's VictoryCondition handling, and then the type.
 */
using UnityEngine;

[CreateAssetMenu( fileName = "CompoundVictoryCondition", menuName = "Victory Conditions/Compound" )]
public class CompoundVictoryCondition : VictoryCondition
{
	public enum Type
	{
		All,
		Any
	}

	public VictoryCondition[] conditions;
	public Type type;

	public override (CheckResultType, VictoryCondition, float) Check( Player player )
	{
		if ( conditions.Length == 0 )
		{
			return (CheckResultType.None, this, 0);
		}

		switch (type)
		{
			case Type.All:
			{
				var win = true;
				var minFactor = float.MaxValue;
				foreach ( var condition in conditions )
				{
					if ( condition.allPlayers || !player.IsAi )
					{
						var (result, cond, factor) = condition.Check( player );
						// Progress is the lowest checked child factor, e.g. children at 0.5 and
						// 1.0 give 0.5; if every child is skipped, win stays true and the factor
						// stays float.MaxValue.
						minFactor = Mathf.Min( minFactor, factor );
						switch ( result )
						{
							case CheckResultType.Win:
								break;
							case CheckResultType.None:
								win = false;
								break;
							case CheckResultType.Loss:
								// A child Loss ends the check at once and returns that child
								// rather than this compound, with progress 0.
								return (CheckResultType.Loss, cond, 0);
						}
					}
				}

				return (win ? CheckResultType.Win : CheckResultType.None, this, minFactor);
			}
			case Type.Any:
			{
				// none stays true only while no checked child reports None; at the end it means
				// every checked child lost, or none was checked, and the factor is then
				// float.MinValue if none was.
				var none = true;
				var maxFactor = float.MinValue;
				foreach ( var condition in conditions )
				{
					if ( condition.allPlayers || !player.IsAi )
					{
						var (result, cond, factor ) = condition.Check( player );
						maxFactor = Mathf.Max( maxFactor, factor );
						switch ( result )
						{
							case CheckResultType.None:
								none = false;
								break;
							case CheckResultType.Win:
								// The first child Win returns at once with that child and progress
								// 1.
								return (CheckResultType.Win, cond, 1);
						}
					}
				}
				return (none ? CheckResultType.Loss : CheckResultType.None, this, maxFactor);
			}
			default:
				return (CheckResultType.Loss, this, 0);
		}
	}

	/// <summary>
	/// A compound has no single current or target value, so these give empty strings and -1 for no
	/// opponent.
	/// </summary>
	public override string GetCurrent( Player player ) { return ""; }
	public override string GetTarget() { return ""; }
	public override ( int, string ) GetBestOpponent( Player[] players ) { return ( -1, "" ); }

	public override void Serialize(Serializer serializer)
	{
		base.Serialize(serializer);
		serializer.SerializeArray( ref conditions, (ref VictoryCondition victoryCondition) => serializer.Serialize( ref victoryCondition ) );
		serializer.Serialize( ref type );
	}
}
