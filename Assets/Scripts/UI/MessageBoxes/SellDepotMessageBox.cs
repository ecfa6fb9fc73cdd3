/*
 * Confirmation box for selling a depot: Setup shows its selling price, and Sell, from a button or
 * Enter, asks World to sell it and closes.
 */
using UnityEngine;
using UnityEngine.UI;

public class SellDepotMessageBox : MonoBehaviour
{
	public Depot Depot { get; private set; }
	[SerializeField] private Text bottomText;

	public void Setup(Depot depot)
	{
		Depot = depot;
		bottomText.text = Depot.SellingCost.ToString("N0");
	}

	public void Sell()
	{
		World.Instance.SellDepot(Depot);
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
