/*
 * Renders one passenger feedback entry with icons for the opinion, the passenger type and the
 * feedback topic. It also shows a localized hint and from/to lines, in which the {from} and {to}
 * placeholders are replaced by the translated station names. Setup stores the feedback so that
 * UpdateTexts can run Setup again with it. Start does this once, and it repeats on every language
 * change until the object is destroyed.
 */
using UnityEngine;
using UnityEngine.UI;

public class FeedbackText : MonoBehaviour
{
    [SerializeField] Image uiOpinion;
    [SerializeField] Image uiPassengerType;
    [SerializeField] Image uiItemType;
    [SerializeField] Text uiUpperText;
    [SerializeField] Text uiLowerText;
    [SerializeField] Text uiHintText;
    [Space]
    [SerializeField] Sprite opinionPositive;
    [SerializeField] Sprite opinionNegative;
    [Space]
    [SerializeField] Sprite passengerPoor;
    [SerializeField] Sprite passengerRich;
    [SerializeField] Sprite passengerCargo;
    [Space]
    [SerializeField] Sprite typeComfortPoor;
    [SerializeField] Sprite typeComfortRich;
    [SerializeField] Sprite typeTicketsPoor;
    [SerializeField] Sprite typeTicketsRich;
    [SerializeField] Sprite typeSpeed;

    /// <summary>
    /// Kept from the last Setup call so the texts can be rebuilt in a new language.
    /// </summary>
    Vehicle.Feedback Feedback;

    public void Setup(Vehicle.Feedback feedback)
    {
        Feedback = feedback;
        uiOpinion.sprite = feedback.positive ? opinionPositive : opinionNegative;

        switch(feedback.passengerType)
        {
            case Vehicle.Feedback.PassengerType.Poor: uiPassengerType.sprite = passengerPoor; break;
            case Vehicle.Feedback.PassengerType.Rich: uiPassengerType.sprite = passengerRich; break;
            case Vehicle.Feedback.PassengerType.Cargo: uiPassengerType.sprite = passengerCargo; break;
        }

        string hint = "";

        switch (feedback.itemType)
        {
            case Vehicle.Feedback.ItemType.Tickets:
                // Only rich passengers get the rich ticket icon, while poor passengers and cargo
                // share the poor one.
                uiItemType.sprite = feedback.passengerType == Vehicle.Feedback.PassengerType.Rich ? typeTicketsRich : typeTicketsPoor;
                switch (feedback.passengerType)
                {
                    case Vehicle.Feedback.PassengerType.Poor:
                    case Vehicle.Feedback.PassengerType.Rich:
                        hint = feedback.positive ? TextDatabase.Translate("vehicle_window.feedback_item.tickets.people.positive") : TextDatabase.Translate("vehicle_window.feedback_item.tickets.people.negative"); break;
                    case Vehicle.Feedback.PassengerType.Cargo:
                        hint = feedback.positive ? TextDatabase.Translate("vehicle_window.feedback_item.tickets.cargo.positive") : TextDatabase.Translate("vehicle_window.feedback_item.tickets.cargo.negative"); break;
                }
                break;
            case Vehicle.Feedback.ItemType.Comfort:
                uiItemType.sprite = feedback.passengerType == Vehicle.Feedback.PassengerType.Rich ? typeComfortRich : typeComfortPoor;
                // Comfort has no cargo text, so for cargo the hint stays empty and the poor
                // comfort icon is shown.
                switch (feedback.passengerType)
                {
                    case Vehicle.Feedback.PassengerType.Poor:
                    case Vehicle.Feedback.PassengerType.Rich:
                        hint = feedback.positive ? TextDatabase.Translate("vehicle_window.feedback_item.comfort.people.positive") : TextDatabase.Translate("vehicle_window.feedback_item.comfort.people.negative"); break;
                }
                break;
            case Vehicle.Feedback.ItemType.Speed:
                uiItemType.sprite = typeSpeed;
                switch (feedback.passengerType)
                {
                    case Vehicle.Feedback.PassengerType.Poor:
                    case Vehicle.Feedback.PassengerType.Rich:
                        hint = feedback.positive ? TextDatabase.Translate("vehicle_window.feedback_item.speed.people.positive") : TextDatabase.Translate("vehicle_window.feedback_item.speed.people.negative"); break;
                    case Vehicle.Feedback.PassengerType.Cargo:
                        hint = feedback.positive ? TextDatabase.Translate("vehicle_window.feedback_item.speed.cargo.positive") : TextDatabase.Translate("vehicle_window.feedback_item.speed.cargo.negative"); break;
                }
                break;
        }

        // Station names are used as text IDs, so a name missing from the table appears as
        // !!!Name!!!.
        string from = TextDatabase.Translate(feedback.from.Name);
        string to = TextDatabase.Translate(feedback.to.Name);

        // Both placeholders are replaced in the hint, while the upper and lower lines each replace
        // only their own.
        uiHintText.text = hint.Replace("{from}", from).Replace("{to}", to);
        uiUpperText.text = TextDatabase.Translate("vehicle_window.feedback_item.from").Replace("{from}", from);
        uiLowerText.text = TextDatabase.Translate("vehicle_window.feedback_item.to").Replace("{to}", to);
    }

    void Start()
    {
        // Runs Setup again with the stored feedback so the texts match the language that is
        // current at Start.
        UpdateTexts();
        TextDatabase.OnCurrentLanguageChanged += UpdateTexts;
    }

    void OnDestroy()
    {
        // Removes the handler from the static event, which would otherwise keep calling into this
        // destroyed component.
        TextDatabase.OnCurrentLanguageChanged -= UpdateTexts;
    }

    void UpdateTexts()
    {
        Setup(Feedback);
    }
}
