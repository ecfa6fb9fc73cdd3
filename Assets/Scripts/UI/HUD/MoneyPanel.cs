/*
 * Keeps a HUD panel showing the player's money and vehicle count in step with Player events, and
 * shows a signed figure for recent money changes. Start subscribes to those events and draws the
 * first state, and OnDestroy removes the same handlers. UpdateMoneyUI adds each change to
 * diffMoney, and Update turns that sum into a label that stays and then fades.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MoneyPanel : MonoBehaviour
{
	[SerializeField] private Image uiMoneyBackground;
	[SerializeField] private Blinking uiMoneyBlinkingOverlay;
	[SerializeField] private Text uiMoney;
	[SerializeField] private Text uiDiff;
	[SerializeField] private Text uiVehicleLimit;
	[SerializeField] private Blinking uiVehicleBlinkingOverlay;
	[SerializeField] private GameObject uiVehicleLimitPanel;
	[SerializeField] private Sprite MoneyBackgroundGreen;
	[SerializeField] private Sprite MoneyBackgroundRed;

	/// <summary>
	/// Filled in Start and emptied in OnDestroy, so the static blink methods reach every panel that
	/// has started and is not yet destroyed.
	/// </summary>
	private static List<MoneyPanel> instances = new List<MoneyPanel>();
	/// <summary>
	/// Seconds left on the change label; -1 means none is showing, which lets the first change
	/// appear on the next frame.
	/// </summary>
	float diffMoneyTimeLeft = -1;
	long diffMoney = 0;

	private void Start()
	{
		uiDiff.gameObject.SetActive(false);
		WorldView view = WorldView.Instance;
		view.Player.OnMoneyChange += UpdateMoneyUI;
		// Passing a change of 0 draws the total without adding anything to the change label.
		UpdateMoneyUI(view.Player.Money, 0, null);

		uiVehicleLimitPanel.SetActive(view.Player.MaxVehicleCount > 0);
		view.Player.OnVehicleAdded += UpdateVehicleCount;
		view.Player.OnVehicleRemoved += UpdateVehicleCount;
		UpdateVehicleCount(null);

		instances.Add(this);
	}

	private void OnDestroy()
	{
		WorldView.Instance.Player.OnMoneyChange -= UpdateMoneyUI;
		WorldView.Instance.Player.OnVehicleAdded -= UpdateVehicleCount;
		WorldView.Instance.Player.OnVehicleRemoved -= UpdateVehicleCount;

		instances.Remove(this);
	}

	private void Update()
	{
		if (diffMoneyTimeLeft > 0)
		{
			diffMoneyTimeLeft -= Time.deltaTime;
			if (diffMoneyTimeLeft <= 0)
			{
				uiDiff.gameObject.SetActive(false);
			}
			else
			{
				Color c = uiDiff.color;
				// Opaque for the first half of the show time, then fades: with a 2 s duration, 1.5
				// s left gives alpha 1 and 0.5 s left gives 0.5.
				c.a = Mathf.Clamp01(diffMoneyTimeLeft / (GameData.Data.MoneyChangeShowDuration * 0.5f));
				uiDiff.color = c;
			}
		}

		// A new figure replaces the current one only once it has begun to fade, so changes
		// arriving before that keep adding up in diffMoney.
		if (diffMoney != 0 && diffMoneyTimeLeft <= GameData.Data.MoneyChangeShowDuration * 0.5f)
		{
			uiDiff.text = ((diffMoney > 0) ? "+" : "") + diffMoney.ToString("N0");
			uiDiff.color = (diffMoney > 0) ? Color.green : Color.red;
			uiDiff.gameObject.SetActive(true);
			diffMoneyTimeLeft = GameData.Data.MoneyChangeShowDuration;
			diffMoney = 0;
		}
	}

	private void UpdateMoneyUI(long total, long change, Vector2? position)
	{
		uiMoneyBackground.sprite = total >= 0 ? MoneyBackgroundGreen : MoneyBackgroundRed;
		uiMoney.text = string.Format("{0:N0}", total);
		diffMoney += change;
	}

	private void UpdateVehicleCount(Vehicle vehicle)
	{
		Player player = WorldView.Instance.Player;
		uiVehicleLimit.text = string.Format("{0}/{1}", player.Vehicles.Count, player.MaxVehicleCount);
	}

	public static void BlinkOverlay()
	{
		foreach (MoneyPanel panel in instances)
		{
			panel.uiMoneyBlinkingOverlay.Show();
		}
	}

	public static void BlinkVehicleOverlay()
	{
		foreach (MoneyPanel panel in instances)
		{
			panel.uiVehicleBlinkingOverlay.Show();
		}
	}
}
