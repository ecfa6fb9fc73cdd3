/*
 * One row listing two counts of passengers or goods bound for a destination station, with a
 * translated destination name that is refreshed on language changes. Locate moves the camera to
 * that station.
 */
using UnityEngine;
using UnityEngine.UI;

public class ItemPassengersVehicle : MonoBehaviour
{
    [SerializeField] Image uiIconCount2;
    [SerializeField] Text uiCount2;
    [SerializeField] Image uiIconCount1;
    [SerializeField] Text uiCount1;
    [SerializeField] Text uiDestination;
    [SerializeField] Sprite cargoIcon;

    Station destination;

    public void Setup(int count1, int count2, Station destination, bool cargo)
    {
        this.destination = destination;
        uiCount1.text = count1.ToString();
        uiCount2.text = count2.ToString();
        // A count of zero hides both its number and its icon.
        uiCount1.gameObject.SetActive(count1 > 0);
        uiIconCount1.gameObject.SetActive(count1 > 0);
        uiCount2.gameObject.SetActive(count2 > 0);
        uiIconCount2.gameObject.SetActive(count2 > 0);

        // Cargo swaps only the second icon to the cargo sprite.
        if (cargo) uiIconCount2.sprite = cargoIcon;

        UpdateTexts();
    }

    void Start()
    {
        UpdateTexts();
        TextDatabase.OnCurrentLanguageChanged += UpdateTexts;
    }

    void OnDestroy()
    {
        TextDatabase.OnCurrentLanguageChanged -= UpdateTexts;
    }

    void UpdateTexts()
    {
        uiDestination.text = TextDatabase.Translate(destination.Name);
    }

    public void Locate()
    {
        WorldView.Instance.SetCameraPosition(destination.Position);
    }
}
