/*
 * Editor-created asset for one city tag: title, description and sprite, incoming and outgoing
 * bonus ranges, a distance limit, a probability weight and factors on poor and rich requirements.
 */
using UnityEngine;

[CreateAssetMenu( fileName = "Tag", menuName = "Tag/Tag" )]
public class TagData : ScriptableObject
{
	public string Title;
	public string Description;
	/// <summary>
	/// Range limits inspector input to 0 through 1; the bonus and requirement factors below all
	/// default to 1.
	/// </summary>
	[Range( 0, 1 )] public float Exclusive;
	public Sprite Sprite;
	public float MinIncomingBonus = 1;
	public float MaxIncomingBonus = 1;
	public float MinOutgoingBonus = 1;
	public float MaxOutgoingBonus = 1;
	public float MaxDistance = float.MaxValue;
	public int Probability = 1;
	public float PoorComfortRequirementFactor = 1.0f;
	public float PoorSpeedRequirementFactor = 1.0f;
	public float PoorTicketRequirementFactor = 1.0f;
	public float RichComfortRequirementFactor = 1.0f;
	public float RichSpeedRequirementFactor = 1.0f;
	public float RichTicketRequirementFactor = 1.0f;
}
