/*
 * Keeps three HUD lists (road, rail, air) of depot rows for the local player in step with the
 * world's depot add and remove events. Start subscribes, then fills the lists from the existing
 * depots. Each row is cloned from one prototype under its travel type's list. A per-list
 * placeholder is hidden once a row is added and shown again when the player has no depot of that
 * type left.
 */
using UnityEngine;
using UnityEngine.UI;

public class DepotPanel : MonoBehaviour
{
	[SerializeField]
	ItemDepotPanel itemPrototype;
	[SerializeField]
	RectTransform uiRoadList;
	[SerializeField]
	RectTransform uiRailList;
	[SerializeField]
	RectTransform uiAirList;
	[SerializeField]
	GameObject uiNoRoadItems;
	[SerializeField]
	GameObject uiNoRailItems;
	[SerializeField]
	GameObject uiNoAirItems;
	[SerializeField]
	Text uiRoadBottomText;
	[SerializeField]
	Text uiRailBottomText;
	[SerializeField]
	Text uiAirBottomText;
	[SerializeField]
	Image uiRoadBottomImage;
	[SerializeField]
	Image uiRailBottomImage;
	[SerializeField]
	Image uiAirBottomImage;
	[SerializeField]
	private TabToggle uiTrainTab;
	[SerializeField]
	private TabToggle uiPlaneTab;

	void Start()
	{
		// Every player's depots raise these events; AddDepot and RemoveDepot skip those not owned
		// by the local player.
		World.Instance.OnDepotAdded += AddDepot;
		World.Instance.OnDepotRemoved += RemoveDepot;

		foreach (Depot depot in World.Instance.Depots)
		{
			AddDepot(depot, false);
		}

		// The train and plane tabs are clickable only when the game settings allow that vehicle
		// class; the road tab is not touched here.
		uiTrainTab.interactable = World.Instance.GameSettings.allowedTrains;
		uiPlaneTab.interactable = World.Instance.GameSettings.allowedPlanes;
	}

	void OnDestroy()
	{
		World.Instance.OnDepotAdded -= AddDepot;
		World.Instance.OnDepotRemoved -= RemoveDepot;
	}

	void AddDepot(Depot depot, bool isNew)
	{
		if (depot.Player != WorldView.Instance.Player)
		{
			return;
		}
		RectTransform list = null;
		Text uiBottomText = null;
		Image uiBottomImage = null;
		GameObject uiNoItems = null;

		switch (depot.TravelType)
		{
			case TravelType.Road:
				list = uiRoadList;
				uiNoItems = uiNoRoadItems;
				uiBottomText = uiRoadBottomText;
				uiBottomImage = uiRoadBottomImage;
				break;
			case TravelType.Rail:
				list = uiRailList;
				uiNoItems = uiNoRailItems;
				uiBottomText = uiRailBottomText;
				uiBottomImage = uiRailBottomImage;
				break;
			case TravelType.Air:
				list = uiAirList;
				uiNoItems = uiNoAirItems;
				uiBottomText = uiAirBottomText;
				uiBottomImage = uiAirBottomImage;
				break;
		}

		// Setup receives the list's bottom text and image, so every row in one list writes to the
		// same pair.
		ItemDepotPanel item = Instantiate(itemPrototype, list);
		item.Setup(depot, uiBottomText, uiBottomImage);

		uiNoItems.SetActive(false);
	}

	void RemoveDepot(Depot depot)
	{
		if (depot.Player != WorldView.Instance.Player)
		{
			return;
		}
		RectTransform list = null;
		GameObject uiNoItems = null;

		switch (depot.TravelType)
		{
			case TravelType.Road:
				list = uiRoadList;
				uiNoItems = uiNoRoadItems;
				break;
			case TravelType.Rail:
				list = uiRailList;
				uiNoItems = uiNoRailItems;
				break;
			case TravelType.Air:
				list = uiAirList;
				uiNoItems = uiNoAirItems;
				break;
		}

		// Rows are matched by Depot reference, and only the first match is destroyed.
		for (int i = 0, count = list.childCount; i < count; i++)
		{
			ItemDepotPanel itemStation = list.GetChild(i).GetComponent<ItemDepotPanel>();
			if (itemStation.Depot == depot)
			{
				Destroy(itemStation.gameObject);
				break;
			}
		}

		// The placeholder is decided from the player's depot list of this travel type rather than
		// from the child count, since Destroy only takes effect at the end of the frame.
		int depotCount = 0;
		foreach (Depot d in WorldView.Instance.Player.Depots)
			if (d.TravelType == depot.TravelType)
				depotCount++;

		uiNoItems.SetActive(depotCount == 0);
	}
}
