/*
 * Shows one game-event message at a time, with an icon, a text and a sound, and queues the rest in
 * arrival order. On start it subscribes to the world's depot and vehicle events and to each
 * existing depot and vehicle. Repair completions of the local player's depots and dirty-action
 * results for the local player become messages. While a message is current, Update slides the
 * panel down and counts down its five seconds. Once no message remains, it slides the panel back
 * up to where it started.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class EventMessagePanel : MonoBehaviour
{
    #region Enumerations

    /// <summary>
    /// Chosen per message by VehicleRepaired and DirtyActionExecuted, and read by ShowMessage to
    /// pick an audio source.
    /// </summary>
    public enum SoundType
    {
        RepairVehicle,
        RepairTrain,
        RepairPlane,
        Positive,
        Negative,
        Neutral
    }

    #endregion
    #region Private serializable fields

    [SerializeField]
    private Image uiIcon;

    [SerializeField]
    private Text uiText;

    [SerializeField]
    private AudioSource soundRepairVehicle;

    [SerializeField]
    private AudioSource soundRepairTrain;

    [SerializeField]
    private AudioSource soundRepairPlane;

    [SerializeField]
    private AudioSource soundPositive;

    [SerializeField]
    private AudioSource soundNegative;

    [SerializeField]
    private AudioSource soundNeutral;

    #endregion

    #region Private fields

    /// <summary>
    /// The message on display. Null means the panel is idle, so Update slides it back up. Locate
    /// reads its position.
    /// </summary>
    private Message currentMessage;

    /// <summary>
    /// Seconds the current message still has on screen. NewMessage shows a new message at once only
    /// when this is at or below zero; otherwise the message is queued.
    /// </summary>
    private float currentMessageTimeLeft = 0f;

    /// <summary>
    /// Vertical limits of the slide, taken once in Start. Top is the starting local y, and bottom
    /// is one panel height below it. For example, top 0 and height 80 give bottom -80.
    /// </summary>
    private float top, bottom;

    #endregion

    #region MonoBehaviour methods

    private void Start()
    {
        top = transform.localPosition.y;
        bottom = top - (transform as RectTransform).rect.height;

        // Clears the label so no text shows before the first message.
        uiText.text = "";

        // The world's add and remove events keep depots and vehicles created later wired up; the
        // two loops below cover those that already exist when the panel starts.
        World.Instance.OnDepotAdded += AddDepot;
        World.Instance.OnDepotRemoved += RemoveDepot;
        World.Instance.OnVehicleAdded += AddVehicle;
        World.Instance.OnVehicleRemoved += RemoveVehicle;

        foreach (Depot depot in World.Instance.Depots)
        {
            // False marks a depot that existed before the panel started; AddDepot does not read
            // the flag.
            AddDepot(depot, false);
        }

        foreach (Vehicle vehicle in World.Instance.Vehicles)
        {
            AddVehicle(vehicle);
        }
    }
    #endregion

    #region Public methods

    /// <summary>
    /// Wraps the arguments in a Message and either shows it now or appends it to the queue.
    /// Position may be null, and then Locate does nothing while this message is shown.
    /// </summary>
    public void NewMessage(Sprite icon, string text, Vector2? position, SoundType soundType)
    {
        Message message = new Message();
        message.Icon = icon;
        message.Text = text;
        message.Position = position;
        message.soundType = soundType;

        // A running timer means another message is still on screen, so this one waits its turn
        // behind earlier queued messages.
        if (currentMessageTimeLeft <= 0f)
        {
            ShowMessage(message);
        }
        else
        {
            messageQueue.Add(message);
        }
    }

    /// <summary>
    /// Called by NewMessage and by Update when the previous message expires. It plays the sound for
    /// the message's type, restarts the timer and puts the icon and text on the panel.
    /// </summary>
    private void ShowMessage(Message message)
    {
        switch (message.soundType)
        {
            case SoundType.RepairVehicle:
                soundRepairVehicle.Play();
                break;
            case SoundType.RepairTrain:
                soundRepairTrain.Play();
                break;
            case SoundType.Positive:
                soundPositive.Play();
                break;
            case SoundType.Negative:
                soundNegative.Play();
                break;
            case SoundType.Neutral:
                soundNeutral.Play();
                break;
        }

        // Every shown message stays for five seconds, including the ones taken from the queue.
        currentMessageTimeLeft = 5.0f;
        currentMessage = message;

        uiIcon.sprite = message.Icon;
        uiText.text = message.Text;
    }
    #endregion

    #region Private methods

    /// <summary>
    /// Runs the timer and the slide each frame: 100 local units per second downward while a message
    /// is current, and upward while idle. With a panel 80 high, the slide takes 0.8 s each way.
    /// </summary>
    private void Update()
    {
        float downMoveInPixelPerSecond = 100f;

        if(currentMessage != null)
        {
            if (transform.localPosition.y > bottom)
            {
                var localPosition = transform.localPosition;

                // this should never be lower than bottom, but just by safety we take Max / Min
                localPosition.y = Mathf.Max(localPosition.y - Time.deltaTime * downMoveInPixelPerSecond, bottom);

                transform.localPosition = localPosition;
            }

            currentMessageTimeLeft -= Time.deltaTime;

            if (currentMessageTimeLeft <= 0f)
            {
                // On expiry the oldest queued message is shown and then removed from the front.
                // With an empty queue the panel goes idle and starts sliding back up.
                if (messageQueue.Count > 0)
                {
                    ShowMessage(messageQueue[0]);
                    messageQueue.RemoveAt(0);
                }
                else
                {
                    currentMessage = null;
                }                    
            }
        }
        else
        {
            if (transform.localPosition.y < top)
            {
                var localPosition = transform.localPosition;

                // this should never be higher than top, but just by safety we take Max / Min
                localPosition.y = Mathf.Min(localPosition.y + Time.deltaTime * downMoveInPixelPerSecond, top);

                transform.localPosition = localPosition;
            }
        }
    }

    /// <summary>
    /// Moves the camera to the current message's position. The null-conditional covers both having
    /// no message and a message without a position.
    /// </summary>
    public void Locate()
    {
        if (currentMessage?.Position != null)
        {
            WorldView.Instance.SetCameraPosition(currentMessage.Position.Value);
        }
    }

    /// <summary>
    /// AddDepot subscribes this only for the local player's depots. Road vehicles get the vehicle
    /// repair sound, rail vehicles the train sound, and every other travel type the plane sound.
    /// The message points at the depot's station.
    /// </summary>
    private void VehicleRepaired(Depot depot, Vehicle vehicle)
    {
        DepotData depotData = depot.Data;
        SoundType soundType = vehicle.TravelType == TravelType.Road ? SoundType.RepairVehicle :
                                vehicle.TravelType == TravelType.Rail ? SoundType.RepairTrain :
                                SoundType.RepairPlane;

        NewMessage(depotData.VehicleRepairedIcon, TextDatabase.Translate("message.vehicle_repaired"),
                depot.Station.Position, soundType);

        Tutorial.Instance?.VehicleRepaired();
    }

    /// <summary>
    /// Subscribed on every depot and vehicle, so this check keeps only actions whose player is the
    /// local one. The text arrives as a key and is translated here, and success picks the positive
    /// or negative sound.
    /// </summary>
    private void DirtyActionExecuted(Player player, Sprite icon, string text, bool success, Vector2? position)
    {
        if (player == WorldView.Instance.Player)
        {
            NewMessage(icon, TextDatabase.Translate(text), position,
                    success ? SoundType.Positive : SoundType.Negative);
        }
    }


    /// <summary>
    /// Repair messages are hooked only for depots of the local player. Dirty-action results are
    /// hooked for all depots and filtered by player in the handler.
    /// </summary>
    private void AddDepot(Depot depot, bool isNew)
    {
        if(depot.Player == WorldView.Instance.Player)
        {
            depot.OnVehicleRepairFinished += VehicleRepaired;
        }

        depot.OnDirtyActionExecuted += DirtyActionExecuted;
    }

    /// <summary>
    /// Uses the same player check as AddDepot, so the handlers added there are the ones removed
    /// here.
    /// </summary>
    private void RemoveDepot(Depot depot)
    {
        if (depot.Player == WorldView.Instance.Player)
        {
            depot.OnVehicleRepairFinished -= VehicleRepaired;
        }

        depot.OnDirtyActionExecuted -= DirtyActionExecuted;
    }

    private void AddVehicle(Vehicle vehicle)
    {
        vehicle.OnDirtyActionExecuted += DirtyActionExecuted;
    }

    private void RemoveVehicle(Vehicle vehicle)
    {
        vehicle.OnDirtyActionExecuted -= DirtyActionExecuted;
    }
    #endregion

    #region Private types and data

    /// <summary>
    /// Holds what NewMessage received until ShowMessage displays it.
    /// </summary>
    private class Message
    {
        #region Public fields

        public Sprite Icon;

        public string Text;

        public Vector2? Position;

        public SoundType soundType;

        #endregion
    }

    /// <summary>
    /// Messages waiting while another one is on screen. Index 0 is the next one shown.
    /// </summary>
    private List<Message> messageQueue = new List<Message>();

    #endregion 
}
