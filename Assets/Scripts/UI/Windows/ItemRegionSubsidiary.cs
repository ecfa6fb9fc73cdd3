/*
 * A list row naming one country of a subsidiary; Locate centres the world camera on that country
 * and Remove asks the world to detach it, both after Setup.
 */
using UnityEngine;
using UnityEngine.UI;

public class ItemRegionSubsidiary : MonoBehaviour
{
    [SerializeField]
	private Text uiText = null;

	public Subsidiary Subsidiary
	{
		get;
		private set;
	}

	public Country Country
	{
		get;
		private set;
	}

	public void Setup(Subsidiary subsidiary, Country country)
	{
		Subsidiary = subsidiary;
		Country = country;

		uiText.text = country.Name;
	}

	public void Locate()
	{
		WorldView.Instance.SetCameraPosition(Country.Position);
	}

	public void Remove()
	{
		World.Instance.RemoveSubsidiaryCountry(Subsidiary, Country);
	}
}
