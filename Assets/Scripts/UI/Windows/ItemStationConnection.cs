/*
 * Shows one station's translated name in a connection's station list and lets the camera jump to
 * it. Setup and Start both write the name, and language-change updates are subscribed in Start and
 * removed in OnDestroy.
 */
using UnityEngine;
using UnityEngine.UI;

public class ItemStationConnection : MonoBehaviour
{
	public Station Station { get; private set; }

	[SerializeField] private Text uiName;

	public void Setup(Station station)
	{
		this.Station = station;

		// Update data
		UpdateName();
	}

	private void Start()
	{
		UpdateName();

		// Update name on language change
		TextDatabase.OnCurrentLanguageChanged += UpdateName;
	}

	private void OnDestroy()
	{
		TextDatabase.OnCurrentLanguageChanged -= UpdateName;
	}

	public void Locate()
	{
		WorldView.Instance.SetCameraPosition(Station.Position);
	}

	private void UpdateName()
	{
		uiName.text = TextDatabase.Translate(Station.Name);
	}
}
