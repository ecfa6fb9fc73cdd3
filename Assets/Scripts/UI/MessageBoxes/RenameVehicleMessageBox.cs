/*
 * Box for renaming one vehicle: Setup keeps the vehicle and shows its name, and Rename, from a
 * button or Enter, sends the new name to World and closes.
 */
using UnityEngine;
using UnityEngine.UI;

public class RenameVehicleMessageBox : MonoBehaviour
{
	public Vehicle Vehicle { get; private set; }
	[SerializeField] private InputField uiName;
	public static bool TutorialArrow = false;

	public void Setup(Vehicle vehicle)
	{
		Vehicle = vehicle;
		uiName.text = vehicle.Name;
	}

	public void Rename()
	{
		World.Instance.SetVehicleName(Vehicle, uiName.text);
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
			Rename();
		}
	}
}
