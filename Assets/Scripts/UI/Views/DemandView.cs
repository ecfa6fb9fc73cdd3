/*
 * Shows a demand icon and, in detailed mode, a rotating readout of comfort, people and speed, with
 * hint labels mirroring the same text. SetDemand formats the values into reused builders, stores
 * income and the blue flag, and refreshes the icon unless detailed mode is on. Toggling Detailed
 * swaps between the sized icon with its uiResearchDemandPoor button and the detail panels, which
 * Update then cycles every DisplayTime seconds. GetDemandSize reports the level stored by the last
 * icon refresh.
 */
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public class DemandView : MonoBehaviour
{
	[SerializeField] Image uiDemand;
	[SerializeField] IconButton uiResearchDemandPoor;
	[SerializeField] GameObject uiComfortPanel;
	[SerializeField] GameObject uiPeoplePanel;
	[SerializeField] GameObject uiSpeedPanel;
	[SerializeField] Text uiComfortText;
	[SerializeField] Text uiPeopleText;
	[SerializeField] Text uiSpeedText;

	[SerializeField] Sprite demandNone;
	[SerializeField] Sprite demandSmall;
	[SerializeField] Sprite demandMedium;
	[SerializeField] Sprite demandLarge;

	[SerializeField] Sprite demandBlueNone;
	[SerializeField] Sprite demandBlueSmall;
	[SerializeField] Sprite demandBlueMedium;
	[SerializeField] Sprite demandBlueLarge;

	[SerializeField] GameObject uiHintArea;
	[SerializeField] GameObject uiSmallHintArea;
	[SerializeField] Text uiHintComfortText;
	[SerializeField] Text uiHintPeopleText;
	[SerializeField] Text uiHintSpeedText;
	[SerializeField] Text uiPriceText;
	[SerializeField] Text uiSmallHintPeopleText;


	/// <summary>
	/// Level 1, 2 or 3 from the last DemandSize call; it stays 0 until one has run.
	/// </summary>
	int demandSize;
	/// <summary>
	/// Kept with blue so that leaving detailed mode can redraw the icon without a new SetDemand
	/// call.
	/// </summary>
	int income;
	bool blue;

	// Thresholds for small, medium and large demand
	public float SmallMedium;
	public float MediumLarge;

	// Whether comfort should be shown to the player
	bool hasComfort;

	// Cached re-used string builders for text in views
	StringBuilder comfortTextBuilder;
	StringBuilder peopleTextBuilder;
	StringBuilder speedTextBuilder;
	StringBuilder priceTextBuilder;

	bool detailed;

	private void Awake()
	{
		comfortTextBuilder = new StringBuilder(20);
		peopleTextBuilder = new StringBuilder(20);
		speedTextBuilder = new StringBuilder(20);
		priceTextBuilder = new StringBuilder(20);
	}

	// Start is called before the first frame update
	void Start()
	{
		uiComfortPanel.SetActive(false);
		uiPeoplePanel.SetActive(false);
		uiSpeedPanel.SetActive(false);
		// The whole view starts hidden; SetDemand shows it again once a non-zero income arrives.
		gameObject.SetActive(false);
		uiHintArea.SetActive(false);

		// Survey permission drives both controls: the button is usable only when surveys are
		// allowed, and the optional small hint area shows only when they are not.
		uiResearchDemandPoor.interactable = World.Instance.GameSettings.allowedSurvey;

		if (uiSmallHintArea != null)
		{
			uiSmallHintArea.SetActive(!World.Instance.GameSettings.allowedSurvey);
		}
	}

	public void SetDemand(float minComfort, float maxComfort, int people, int income, int minSpeed, int maxSpeed, int price, bool blue)
	{
		comfortTextBuilder.Clear();
		// N1 keeps one decimal, so 2.5 to 3 prints as "2.5 - 3.0", with culture-dependent
		// separators.
		comfortTextBuilder.AppendFormat("{0:N1}", minComfort);
		comfortTextBuilder.Append(" - ");
		comfortTextBuilder.AppendFormat("{0:N1}", maxComfort);

		peopleTextBuilder.Clear();
		peopleTextBuilder.Append(people);

		speedTextBuilder.Clear();
		speedTextBuilder.AppendFormat("{0:N0}", minSpeed);
		speedTextBuilder.Append(" - ");
		speedTextBuilder.AppendFormat("{0:N0}", maxSpeed);

		priceTextBuilder.Clear();
		priceTextBuilder.Append(price);

		// Comfort counts as present only when the minimum is positive, which makes Show rotate
		// three panels instead of two.
		hasComfort = minComfort > 0f;

		// Zero income hides the whole view, whatever the other values are.
		gameObject.SetActive(income != 0);

		uiComfortText.text = comfortTextBuilder.ToString();
		uiHintComfortText.text = uiComfortText.text;

		uiPeopleText.text = peopleTextBuilder.ToString();
		uiHintPeopleText.text = uiPeopleText.text;
		if (uiSmallHintPeopleText)
		{
			uiSmallHintPeopleText.text = uiPeopleText.text;
		}

		uiSpeedText.text = speedTextBuilder.ToString();
		uiHintSpeedText.text = uiSpeedText.text;

		uiPriceText.text = priceTextBuilder.ToString();

		this.income = income;
		this.blue = blue;
		// Detailed mode pins the icon to the none sprite, so it is redrawn only outside that mode;
		// the stored values cover the later switch back.
		if (!Detailed)
		{
			DemandSize(income, blue);
		}
	}

	public bool Detailed
	{
		get { return detailed; }
		set
		{
			if (value == detailed)
			{
				return;
			}
			detailed = value;
			if (detailed)
			{

				uiResearchDemandPoor.gameObject.SetActive(false);
				uiDemand.sprite = blue ? demandBlueNone : demandNone;
				// Called at once so that the correct panel appears without waiting for the next
				// Update.
				Show((int)(Time.time / DisplayTime));

				uiHintArea.SetActive(true);

			}
			else
			{
				uiResearchDemandPoor.gameObject.SetActive(true);
				// Uses the stored income, which SetDemand may have changed while detailed mode was
				// on.
				DemandSize(income, blue);

				uiComfortPanel.SetActive(false);
				uiPeoplePanel.SetActive(false);
				uiSpeedPanel.SetActive(false);

				uiHintArea.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Callers pass income as the value tested against the thresholds. On Easy and Normal the
	/// sprite never shows the size, but the level is stored either way. With SmallMedium 10 and
	/// MediumLarge 50, a value of 30 gives the medium sprite on harder settings and level 2; 0
	/// hides the icon and still stores level 1.
	/// </summary>
	void DemandSize(int demandSize, bool blue)
	{
		uiDemand.gameObject.SetActive(demandSize != 0);
		uiDemand.GetComponent<Image>().color = demandSize != 0 ? Color.white : new Color(1,1,1,0);

		GameSettings.Difficulty difficuly = World.Instance.GameSettings.difficulty;
		if (difficuly == GameSettings.Difficulty.Easy || difficuly == GameSettings.Difficulty.Normal)
		{
			uiDemand.sprite = blue ? demandBlueNone : demandNone;
		}
		else if (demandSize <= SmallMedium)
		{
			uiDemand.sprite = blue ? demandBlueSmall : demandSmall;
		}
		else if (demandSize <= MediumLarge)
		{
			uiDemand.sprite = blue ? demandBlueMedium : demandMedium;
		}
		else
		{
			uiDemand.sprite = blue ? demandBlueLarge : demandLarge;
		}

		if (demandSize <= SmallMedium)
			this.demandSize = 1;
		else if (demandSize <= MediumLarge)
			this.demandSize = 2;
		else
			this.demandSize = 3;
	}

	int DisplayTime = 3;

	/// <summary>
	/// s counts the whole DisplayTime periods elapsed, and the modulo picks a panel. With comfort
	/// and DisplayTime 3, Time.time 7.5 gives s 2 and the speed panel; without comfort the same
	/// time gives 2 % 2 = 0, the people panel.
	/// </summary>
	void Show(int s)
	{
		if (hasComfort)
		{
			s %= 3;
			uiComfortPanel.SetActive(s == 0);
			uiPeoplePanel.SetActive(s == 1);
			uiSpeedPanel.SetActive(s == 2);
		}
		else
		{
			s %= 2;
			uiPeoplePanel.SetActive(s == 0);
			uiSpeedPanel.SetActive(s == 1);
		}
	}

	public int GetDemandSize()
	{
		return demandSize;
	}

	private void Update()
	{
		// Re-evaluated every frame so that the visible panel follows the clock.
		if (detailed)
		{
			Show((int)(Time.time / DisplayTime));
		}
	}
}
