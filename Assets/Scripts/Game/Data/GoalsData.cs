/*
 * Editor-created asset that stores two integer goal values, nothing else.
 */
using UnityEngine;

[CreateAssetMenu( fileName = "Goals", menuName = "Goals" )]
public class GoalsData : ScriptableObject
{
	public int GetRich;
	public int MasterTransporter;
}
