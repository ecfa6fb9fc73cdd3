/*
 * A station window that shows the station's translated name, a size icon and a live list of demand
 * rows toward other stations in unlocked countries. Setup and every frame's Update rebuild the
 * list through UpdateDemand, which reuses, creates or destroys the row objects tracked in others.
 * The title is translated again on each language change from Start until OnDestroy.
 */
using UnityEngine;

public class StationWindow : MonoBehaviour
{
    
    [SerializeField]
	private ItemWindowDemand uiItemPrototype = null;

	[SerializeField]
	private MovingText uiTitle = null;

    [SerializeField]
	private UnityEngine.UI.Image uiWindowIcon = null;

	[SerializeField]
	private Sprite smallCityIcon = null;

    [SerializeField]
	private Sprite mediumCityIcon = null;

    [SerializeField]
	private Sprite largeCityIcon = null;

	[SerializeField]
	private Transform uiListContent = null;

	public Station Station
	{
		get;
		private set;
	}

	public void Setup(Station station)
	{
		Station = station;

		if (Station != null)
		{
			UpdateName();
			switch (Station.Size)
			{
			// A size matching none of the three constants leaves the icon unchanged.
			case Station.SmallSize:
				uiWindowIcon.sprite = smallCityIcon;
				break;
			case Station.MediumSize:
				uiWindowIcon.sprite = mediumCityIcon;
				break;
			case Station.LargeSize:
				uiWindowIcon.sprite = largeCityIcon;
				break;
			}
		}
	
		UpdateDemand();
	}

	private void Start()
	{
		// Does nothing when Setup has not yet given a station.
		UpdateName();
		TextDatabase.OnCurrentLanguageChanged += UpdateName;
	}

	private void OnDestroy()
	{
		TextDatabase.OnCurrentLanguageChanged -= UpdateName;
	}

	private void UpdateName()
	{
		if (Station != null)
		{
			uiTitle.Text = TextDatabase.Translate(Station.Name);
		}
	}

	public void Locate()
	{
		WorldView.Instance.SetCameraPosition(Station.Position);
	}

	private void Update()
	{
		UpdateDemand();
	}

	private void UpdateDemand()
	{
		// Mark phase: every row is flagged unseen; tuples are value types, so the changed copy
		// must be written back into the list.
		for (int i = 0; i < others.Count; i++)
		{
			var item = others[i];
			item.Item3 = false;
			others[i] = item;
		}

		Player player = WorldView.Instance.Player;

		foreach (Station other in World.Instance.Stations)
		{
			if (player.IsCountryUnlocked(other.Country))
			{
				Demand buildBackward = Demand.DemandPoor(Station, other);
				Demand buildForward = Demand.DemandPoor(other, Station);

				Demand supplyBackward = Demand.DemandRich(Station, other);
				Demand supplyForward = Demand.DemandRich(other, Station);

				Demand shipBackward = Demand.DemandCargo(Station, other);
				Demand shipForward = Demand.DemandCargo(other, Station);

				// Stations with no demand of any kind get no row, so an existing row for them is
				// swept below.
				if (buildBackward != null || buildForward != null || supplyBackward != null || supplyForward != null || shipBackward != null || shipForward != null)
				{
					float totalBuildIncome = (buildBackward != null ? buildBackward.totalIncomePerDayBackward : 0) + (buildForward != null ? buildForward.totalIncomePerDayForward : 0);
					float totalSupplyIncome = (supplyBackward != null ? supplyBackward.totalIncomePerDayBackward : 0) + (supplyForward != null ? supplyForward.totalIncomePerDayForward : 0);
					float totalCargoIncome = (shipBackward != null ? shipBackward.totalIncomePerDayBackward : 0) + (shipForward != null ? shipForward.totalIncomePerDayForward : 0);

					// The pool prefers the backward demand, falls back to the forward one, and is
					// 0 when neither exists.
					float pool1 = buildBackward != null ? buildBackward.poolBackward : (buildForward?.poolForward + 0 ?? 0);
					float pool2 = supplyBackward != null ? supplyBackward.poolBackward : (supplyForward?.poolForward + 0 ?? 0);
					float pool3 = shipBackward  != null ? shipBackward.poolBackward : (shipForward?.poolForward + 0 ?? 0);

					int sizeBuild;
					// Income is bucketed by the game-data thresholds: 0 for none, 1 up to the
					// small-medium limit, 2 up to medium-large, 3 above; with limits of 10 and 50,
					// an income of 30 gives 2.
					if (totalBuildIncome == 0)
						sizeBuild = 0;
					else if (totalBuildIncome <= GameData.Data.Demand.DemandSizeSmallMediumPoor)
						sizeBuild = 1;
					else if (totalBuildIncome <= GameData.Data.Demand.DemandSizeMediumLargePoor)
						sizeBuild = 2;
					else
						sizeBuild = 3;

					int sizeSupply;
					if (totalSupplyIncome == 0)
						sizeSupply = 0;
					else if (totalSupplyIncome <= GameData.Data.Demand.DemandSizeSmallMediumRich)
						sizeSupply = 1;
					else if (totalSupplyIncome <= GameData.Data.Demand.DemandSizeMediumLargeRich)
						sizeSupply = 2;
					else
						sizeSupply = 3;

					int sizeShip;
					if (totalCargoIncome == 0)
						sizeShip = 0;
					else if (totalCargoIncome <= GameData.Data.Demand.DemandSizeSmallMediumCargo)
						sizeShip = 1;
					else if (totalCargoIncome <= GameData.Data.Demand.DemandSizeMediumLargeCargo)
						sizeShip = 2;
					else
						sizeShip = 3;

					// Rows are matched to stations by a linear search; a found row is set up again
					// and flagged seen, otherwise a new row is cloned under the list content.
					int index = -1;
					for (int i = 0; i < others.Count; i++)
					{
						if (others[i].Item1 == other)
						{
							index = i;
							break;
						}
					}
					if (index != -1)
					{
						var item2 = others[index];
						item2.Item2.Setup(other.Name, sizeBuild, sizeSupply, sizeShip, Station, other, pool1, pool2, pool3);
						item2.Item3 = true;
						others[index] = item2;
					}
					else
					{
						ItemWindowDemand item = GameObject.Instantiate(uiItemPrototype, uiListContent);
						item.Setup(other.Name, sizeBuild, sizeSupply, sizeShip, Station, other, pool1, pool2, pool3);
						others.Add((other, item, true));
					}
				}
			}
		}

		// Sweep phase, walking backward so RemoveAt does not shift entries not yet visited.
		for (int i = others.Count - 1; i != -1; i--)
		{
			if (others[i].Item3 == false)
			{
				Destroy(others[i].Item2.gameObject);
				others.RemoveAt(i);
			}
		}
	}

	/// <summary>
	/// Each entry holds the other station, its row and the flag marking it seen in the current
	/// UpdateDemand pass.
	/// </summary>
	private System.Collections.Generic.List<(Station, ItemWindowDemand, bool)> others = new ();
}
