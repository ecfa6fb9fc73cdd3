/*
 * Editor-created asset describing one mission: its menu sprites and screen prefab, name and
 * conditions text, map and starting region, starting money, feature flags, AI opponents, the
 * victory condition to check and its rewards.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu( fileName = "Mission", menuName = "Mission" )]
public class MissionData : ScriptableObject
{
	public GameObject screenPrototype;
	public Sprite image;
	public Sprite imageClick;
	public Sprite imageHighlight;
	public Sprite imageSelected;
	public string MissionName;
	public string MissionConditions;
	public string mapName;
	public string startingRegion;
	/// <summary>
	/// The allowed flags up to allowedHubs default to off and those from allowedTrains on default
	/// to on, so a new asset permits only the latter group.
	/// </summary>
	public bool allowedManagers = false;
	public bool allowedSubsidiaries = false;
	public bool allowedCountries = false;
	public bool allowedLoans = false;
	public bool allowedDrivers = false;
	public bool allowedBuyingCompanies = false;
	public bool allowedHubs = false;
	public long money = 100000;
	public bool allowedTrains = true;
	public bool allowedPlanes = true;
	public bool allowedRich = true;
	public bool allowedCargo = true;
	public bool allowedVehicleUpgrades = true;
	public bool allowedDepotUpgrades = true;
	public bool allowedSurvey = true;
	public bool showTags = true;
	public GameSettings.Opponent[] Opponents;
	public VictoryCondition victoryCondition;
	public List<RewardItemData> rewards;
}
