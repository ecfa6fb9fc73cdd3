/*
 * Confirmation box for selling a hub: Setup shows its selling price, and Sell, from a button or
 * Enter, asks World to sell it and closes.
 */
using UnityEngine;
using UnityEngine.UI;

public class SellHubMessageBox : MonoBehaviour
{
	public Hub Hub { get; private set; }
	[SerializeField] private Text bottomText;

	public void Setup(Hub hub)
	{
		Hub = hub;
		bottomText.text = Hub.SellingCost.ToString("N0");
	}

	public void Sell()
	{
		World.Instance.SellHub(Hub);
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
