/*
 * Holds the options chosen for a new game: mode, difficulty, mission, starting money, vehicle cap,
 * victory condition, a set of allow flags and the opponent list. Serialize reads or writes them in
 * a fixed order, and fields added in save version 26 are skipped for older saves so those load
 * with defaults. Dump writes a readable subset of the settings to a feedback report.
 */
using static Serializer;
using System;

public class GameSettings : SerializableObject
{
    public enum Mode
    {
        Career,
        Global,
        Free,
        Sandbox
    }

    public enum Difficulty
    {
        Easy,
        Normal,
        Hard,
        Expert
    }

    /// <summary>
    /// The Serializable attribute lets Unity serialize this struct, so opponent entries can be
    /// stored in assets and edited in the inspector.
    /// </summary>
    [Serializable]
    public struct Opponent
    {
        public string StartingCountry;
        public string CompanyName;
        public long StartingMoney;
        public int MaxVehicleCount;
    }


    public GameSettings(LoadConstructor loadConstructor) {}
    public GameSettings() {}

    public Mode mode;
    public Difficulty difficulty;
    public int missionIndex;

    public long money;
    public int maxVehicleCount;
    public VictoryCondition victoryCondition;

    public bool allowedTrains;
    public bool allowedPlanes;
    public bool allowedRich;
    public bool allowedCargo;
    public bool allowedDrivers;
    public bool allowedCompanyBuying;
    public bool allowedCountries;
    /// <summary>
    /// Only vehicle and depot upgrades start allowed; the other flags start false.
    /// </summary>
    public bool allowedVehicleUpgrades = true;
    public bool allowedDepotUpgrades = true;
    public bool allowedSurvey;

    public Opponent[] opponents;

    /// <summary>
    /// The order of these calls is the save format; reordering them breaks loading of existing
    /// saves.
    /// </summary>
    public void Serialize(Serializer serializer)
    {
        serializer.Serialize(ref mode);
        serializer.Serialize(ref difficulty);
        serializer.Serialize(ref missionIndex);
        serializer.Serialize(ref money);

        // Saves older than version 26 leave maxVehicleCount at 0.
        if(serializer.Version >= 26){
            serializer.Serialize(ref maxVehicleCount);
        }

        serializer.Serialize(ref victoryCondition);

        serializer.Serialize(ref allowedTrains);
        serializer.Serialize(ref allowedPlanes);
        serializer.Serialize(ref allowedRich);
        serializer.Serialize(ref allowedCargo);
        serializer.Serialize(ref allowedDrivers);
        serializer.Serialize(ref allowedCompanyBuying);
        serializer.Serialize(ref allowedCountries);
        serializer.Serialize(ref allowedVehicleUpgrades);
        serializer.Serialize(ref allowedDepotUpgrades);
        serializer.Serialize(ref allowedSurvey);

        // The delegate takes each opponent by ref, so on load the struct in the array is filled in
        // place.
        serializer.SerializeArray(ref opponents, delegate (ref Opponent opponent)
        {
            serializer.Serialize(ref opponent.StartingCountry);

            // Older opponent entries store only the starting country; name, money and vehicle cap
            // keep their default values.
            if (serializer.Version >= 26){
                serializer.Serialize(ref opponent.CompanyName);
                serializer.Serialize(ref opponent.StartingMoney);
                serializer.Serialize(ref opponent.MaxVehicleCount);
            }
        });

    }
    
    /// <summary>
    /// Vehicle cap, victory condition and opponents are not written to the dump.
    /// </summary>
    public void Dump(FeedbackDump feedbackDump)
    {
        feedbackDump.AddValue($"mode = {mode}");
        feedbackDump.AddValue($"difficulty = {difficulty}");
        feedbackDump.AddValue($"missionIndex = {missionIndex}");
        feedbackDump.AddValue($"money = {money}");
        feedbackDump.AddValue($"allowedTrains = {allowedTrains}");
        feedbackDump.AddValue($"allowedPlanes = {allowedPlanes}");
        feedbackDump.AddValue($"allowedRich = {allowedRich}");
        feedbackDump.AddValue($"allowedCargo = {allowedCargo}");
        feedbackDump.AddValue($"allowedDrivers = {allowedDrivers}");
        feedbackDump.AddValue($"allowedCompanyBuying = {allowedCompanyBuying}");
        feedbackDump.AddValue($"allowedCountries = {allowedCountries}");
        feedbackDump.AddValue($"allowedVehicleUpgrades = {allowedVehicleUpgrades}");
        feedbackDump.AddValue($"allowedDepotUpgrades = {allowedDepotUpgrades}");
        feedbackDump.AddValue($"allowedSurvey = {allowedSurvey}");
    }
    
}
