/*
 * Confirmation box for selling a vehicle: Setup shows its current price, and Sell, from a button
 * or Enter, asks World to sell it and closes the box.
 */
using UnityEngine;
using UnityEngine.UI;

public class SellVehicleMessageBox : MonoBehaviour
{
	public Vehicle Vehicle { get; private set; }
	[SerializeField] private Text bottomText;

	public void Setup(Vehicle vehicle)
	{
		Vehicle = vehicle;
		bottomText.text = Vehicle.CurrentPrice.ToString("N0");
	}

	public void Sell()
	{
		// Analytics are sent only when World reports that the sale succeeded; the box closes
		// either way.
		if (World.Instance.SellVehicle(Vehicle))
		{
			Analytics.VehicleSell
			(
				Vehicle.VehicleType.Name,
				Vehicle.VehicleType.TravelType,
				Vehicle.TotalDistanceTraveled,
				WorldView.GameSettings.mode,
				World.Instance.Time,
				WorldView.GameSettings.missionIndex
			);
		}
		Destroy(gameObject);
	}

	public void Close()
	{
		Destroy(gameObject);
	}

	private void Update()
	{
		if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
		{
			Sell();
		}
	}
}
