/*
 * Shows or hides the tutorial arrows pointing at the bus driver and train driver sections; there
 * is none for pilots.
 */
using UnityEngine;
using UnityEngine.UI;

public class DriversPanel : MonoBehaviour
{
	[SerializeField]
	private GameObject uiBusDriversTutorialArrow;
	[SerializeField]
	private GameObject uiTrainDriversTutorialArrow;

	public void ShowBusDriversTutorialArrow(bool visible)
	{
		uiBusDriversTutorialArrow.SetActive(visible);
	}

	public void ShowTrainDriversTutorialArrow(bool visible)
	{
		uiTrainDriversTutorialArrow.SetActive(visible);
	}
}
