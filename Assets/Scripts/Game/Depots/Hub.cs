/*
 * Holds a player's hub at a station, with a capacity that grows by upgrade level and a list of
 * items, each joining two stations with their demands. Adding an item subscribes its
 * UpdateTransfered to every demand's OnTransfered, and removing it unsubscribes, so the totals
 * stay current while the item is listed. Upkeep and selling price are derived from the capacity
 * level and the shared HubData. Transfer totals are saved only from save version 39.
 */
using static Serializer;
using System;
using System.Collections.Generic;

public class Hub : SerializableObject
{
    public class Item : SerializableObject
    {
        public Item(LoadConstructor loadConstructor) {}

        public Station Station0;
        public Station Station1;
        public List<Demand> demands = new List<Demand>();

        private int transferedPoor;
        private int transferedRich;
        private int transferedCargo;

        public event Action<int, int, int> OnTransfered;

        public int TransferedPoor { get => transferedPoor; }
        public int TransferedRich { get => transferedRich; }
        public int TransferedCargo { get => transferedCargo; }


        public Item() { }

        /// <summary>
        /// The totals are rebuilt from all demands each time, so the one that fired does not
        /// matter; cargo wins over rich, so demands of cargo 5, rich 3 and poor 2 give (2, 3, 5).
        /// </summary>
        internal void UpdateTransfered(int amount)
        {
            transferedPoor = 0;
            transferedRich = 0;
            transferedCargo = 0;
            foreach (Demand demand in demands)
            {
                if (demand.cargo) transferedCargo += demand.transfered;
                else if (demand.rich) transferedRich += demand.transfered;
                else transferedPoor += demand.transfered;
            }

            OnTransfered?.Invoke(transferedPoor, transferedRich, transferedCargo);
        }

        public void Serialize(Serializer serializer)
        {
            serializer.Serialize(ref Station0);
            serializer.Serialize(ref Station1);
            serializer.Serialize(ref demands);

            // Older saves leave the totals at zero until the next transfer event.
            if (serializer.Version >= 39)
            {
                serializer.Serialize(ref transferedPoor);
                serializer.Serialize(ref transferedRich);
                serializer.Serialize(ref transferedCargo);
            }
        }
    }

    private Station station;
    private Player player;
    private int capacity;
    private int capacityLevel = 0;
    private List<Item> items = new List<Item>();

    public event Action<Item> OnItemAdded;
    public event Action<Item> OnItemRemoved;
    public event Action<int> OnUpgradeCapacity;

    public Station Station => station;
    public Player Player => player;
    public List<Item> Items => items;

    public int Capacity => capacity;
    public int CapacityLevel => capacityLevel;
    /// <summary>
    /// MaxUpgradeCapacityLevel is the highest level allowed, since a hub at that level reports
    /// false.
    /// </summary>
    public bool CapacityUpgradeAvailable => CapacityLevel < Data.MaxUpgradeCapacityLevel;

    /// <summary>
    /// Level 1 pays only the base; level 3 adds two steps of UpkeepCostPerCapacityLevel.
    /// </summary>
    public int UpkeepCost => Data.BaseUpkeepCost + (CapacityLevel - 1) * Data.UpkeepCostPerCapacityLevel;
    /// <summary>
    /// Half of everything paid, with integer division: base 1000 and upgrade 500 at level 2 sell
    /// for 750.
    /// </summary>
    public int SellingCost => (Data.BaseCost + (CapacityLevel - 1) * Data.CapacityUpgradeCost) / 2;

    public HubData Data => GameData.Data.Hub;

    public Hub(LoadConstructor loadConstructor) { }

    internal Hub(Station station, Player player)
    {
        this.station = station;
        this.player = player;
        this.capacity = Data.BaseCapacity;
        // Starting at level 1 keeps the (CapacityLevel - 1) terms in the cost formulas at zero for
        // a new hub.
        this.capacityLevel = 1;
    }

    internal void AddItem(Station station0, Station station1, List<Demand> demands)
    {
        Item item = new Item();
        item.Station0 = station0;
        item.Station1 = station1;
        // The item keeps the caller's list object, so changes to that list show up in the item.
        item.demands = demands;

        foreach(Demand demand in demands)
        {
            demand.OnTransfered += item.UpdateTransfered;
        }

        items.Add(item);

        OnItemAdded?.Invoke(item);
    }

    internal void RemoveItem(Item item)
    {
        foreach(Demand demand in item.demands)
        {
            // Unsubscribing first stops the removed item from reacting to later transfers.
            demand.OnTransfered -= item.UpdateTransfered;
        }

        items.Remove(item);

        OnItemRemoved?.Invoke(item);
    }

    internal void UpgradeCapacity()
    {
        capacityLevel += 1;
        // No check against CapacityUpgradeAvailable is made here.
        capacity += Data.CapacityPerUpgrade;

        OnUpgradeCapacity?.Invoke(CapacityLevel);
    }

    public void Serialize(Serializer serializer)
    {
        serializer.Serialize(ref station);
        serializer.Serialize(ref player);
        serializer.Serialize(ref items);
        serializer.Serialize(ref capacity);
        serializer.Serialize(ref capacityLevel);
    }
    
    public void Dump(FeedbackDump feedbackDump)
    {
        feedbackDump.AddValue("station = " + station.Name);
        feedbackDump.AddValue("player = " + player.Name);
        feedbackDump.AddValue($"capacity = {capacity}");
        feedbackDump.AddValue($"capacityLevel = {capacityLevel}");

        feedbackDump.BeginSection("Items");
        foreach(Item item in items)
        {
            feedbackDump.AddValue(item.Station0.Name + ", " + item.Station1.Name);
        }
        feedbackDump.EndSection();
    }
    
}
