/*
 * One slot row of the hub window, showing either a connection between two stations with its
 * transferred poor, rich and cargo counts, or an empty or disabled placeholder. Setup binds the
 * item and hub through PreInit and PostInit. Only rows with an item subscribe to transfer and
 * language events, and Shutdown drops those subscriptions again.
 */
using UnityEngine;
using UnityEngine.UI;

public class ItemHub : InitBehaviour
{
	public enum Mode
	{
		Empty,
		Disabled,
		Full
	}

	public Hub.Item Item { get; private set; }
	public Hub Hub { get; private set; }

	[SerializeField]
	Text uiStations = null;
	[SerializeField]
	IconButton uiRemoveButton = null;

	[SerializeField]
	GameObject uiEmpty = null;
	[SerializeField]
	GameObject uiDisabled = null;
	[SerializeField]
	GameObject uiFull = null;

	[SerializeField]
	Text uiPoor = null;
	[SerializeField]
	Text uiRich = null;
	[SerializeField]
	Text uiCargo = null;

	BottomTextType bottomTextType;

	public void Setup(Hub.Item item, Hub hub)
	{
		PreInit();

		this.Item = item;
		this.Hub = hub;

		PostInit();
	}

	public void SetMode(Mode mode)
	{
		// Exactly one of the three state objects is active after this call.
		uiEmpty.SetActive(mode == Mode.Empty);
		uiDisabled.SetActive(mode == Mode.Disabled);
		uiFull.SetActive(mode == Mode.Full);
	}

	protected override void Initialize()
	{
		// Empty and disabled rows have no item, so they fill no text and subscribe to nothing.
		if (Item != null)
		{
			UpdateTexts();
			UpdateTransfer(Item.TransferedPoor, Item.TransferedRich, Item.TransferedCargo);

			Item.OnTransfered += UpdateTransfer;
			TextDatabase.OnCurrentLanguageChanged += UpdateTexts;
		}
	}

	protected override void Shutdown()
	{
		if (Item != null)
		{
			Item.OnTransfered -= UpdateTransfer;
			TextDatabase.OnCurrentLanguageChanged -= UpdateTexts;
		}
	}

	private void UpdateTexts()
	{
		uiStations.text = (TextDatabase.Translate(Item.Station0.Name) + " - " + TextDatabase.Translate(Item.Station1.Name));
	}

	private void UpdateTransfer(int poor, int rich, int cargo)
	{
		// Counts are shown with thousands separators.
		uiPoor.text = poor.ToString("N0");
		uiRich.text = rich.ToString("N0");
		uiCargo.text = cargo.ToString("N0");
	}

	public enum BottomTextType
	{
		None,
		Overhaul,
		Sell,
	}

	public void Add()
	{
		WorldView.Instance.NewHubConnection(Hub);
	}

	public void Remove()
	{
		World.Instance.RemoveHubConnection(Hub, Item);
	}
}
