/*
 * Mirrors the player's Steam achievements in static flags and unlocks them when game values cross
 * fixed thresholds. Tick must be called repeatedly once SteamManager is initialized. Its first
 * such call records the app ID and registers the stats callbacks, and later calls retry the stats
 * request until Steam accepts it. When the stats arrive, UserStatsReceived copies each
 * achievement's unlocked state from Steam into its flag. Each Check method tests its flag before
 * anything else, so a raised flag stops further unlock calls for that achievement.
 */
using Steamworks;
using UnityEngine;

public static class Achievements
{
    /// <summary>
    /// App ID of the running game, recorded on the first initialized Tick and compared with the
    /// game ID of incoming stats results.
    /// </summary>
    private static CGameID gameID;
    /// <summary>
    /// The callback handles are kept in static fields so the registrations stay referenced for as
    /// long as the class lives.
    /// </summary>
    private static Callback<UserStatsReceived_t> userStatsReceived;
    private static Callback<UserStatsStored_t> userStatsStored;
    private static Callback<UserAchievementStored_t> userAchievementStored;
    /// <summary>
    /// Set once the callbacks are registered, so Tick registers them only once.
    /// </summary>
    private static bool initialized;
    /// <summary>
    /// Stays false until RequestCurrentStats returns true, so every Tick retries the request until
    /// Steam accepts it.
    /// </summary>
    private static bool requestSent;

    // Company achievements
    private static bool monopolist;

    // Cargo achievements
    private static bool transporter;
    private static bool publictransporter;
    private static bool masstransporter;

    // Route achievements
    private static bool deliverer;
    private static bool federaldeliverer;
    private static bool heavytransport;

    // Vehicle achievements
    private static bool carrier;
    private static bool flagcarrier;
    private static bool worldcarrier;

    // Station achievements
    private static bool globetrotter;

    // Money achievements
    private static bool tycoon;

    // Connection achievements
    private static bool travellingsalesman;

    // Unique achievements
    private static bool variedfleet;

    // Secret achievements
    private static bool onetorulethemall;

    // Completed campaigns
    private static bool campaigneasy;
    private static bool campaignmedium;
    private static bool campaignhard;
    private static bool campaignexpert;

    private static void UserStatsReceived(UserStatsReceived_t callback)
    {
        // Results whose game ID differs from this app's are ignored.
        if ((ulong)gameID != callback.m_nGameID)
        {
            return;
        }

        // Only an OK result lets the calls below overwrite the flags with Steam's stored state.
        // Achievements unlocked in earlier sessions then read true and are not set again. On
        // failure the error is logged and the flags keep their values. Because requestSent is
        // already true, Tick does not ask again.
        if (callback.m_eResult != EResult.k_EResultOK)
        {
            Debug.LogError("RequestStats - failed, " + callback.m_eResult);
            return;
        }

        // Company achievements
        SteamUserStats.GetAchievement("a_monopolist", out monopolist);

        // Cargo achievements
        SteamUserStats.GetAchievement("a_transporter", out transporter);
        SteamUserStats.GetAchievement("a_publictransporter", out publictransporter);
        SteamUserStats.GetAchievement("a_masstransporter", out masstransporter);

        // Route achievements
        SteamUserStats.GetAchievement("a_deliverer", out deliverer);
        SteamUserStats.GetAchievement("a_federaldeliverer", out federaldeliverer);
        SteamUserStats.GetAchievement("a_heavytransport", out heavytransport);

        // Vehicle achievements
        SteamUserStats.GetAchievement("a_carrier", out carrier);
        SteamUserStats.GetAchievement("a_flagcarrier", out flagcarrier);
        SteamUserStats.GetAchievement("a_worldcarrier", out worldcarrier);

        // Station achievements
        SteamUserStats.GetAchievement("a_globetrotter", out globetrotter);

        // Money achievements
        SteamUserStats.GetAchievement("a_tycoon", out tycoon);

        // Connection achievements
        SteamUserStats.GetAchievement("a_travellingsalesman", out travellingsalesman);

        // Unique achievements
        SteamUserStats.GetAchievement("a_variedfleet", out variedfleet);

        // Secret achievements
        SteamUserStats.GetAchievement("a_onetorulethemall", out onetorulethemall);

        // Completed campaigns
        SteamUserStats.GetAchievement("a_campaigneasy", out campaigneasy);
        SteamUserStats.GetAchievement("a_campaignmedium", out campaignmedium);
        SteamUserStats.GetAchievement("a_campaignhard", out campaignhard);
        SteamUserStats.GetAchievement("a_campaignexpert", out campaignexpert);
    }

    private static void UserStatsStored(UserStatsStored_t callback)
    {
    }

    private static void AchievementStored(UserAchievementStored_t callback)
    {
    }

    /// <summary>
    /// Shared by every unlock path. Does nothing when Steam is not initialized, even though the
    /// caller has already raised its flag.
    /// </summary>
    private static void SetAchievement(string id)
    {
        if (!SteamManager.Initialized)
        {
            return;
        }

        // SetAchievement marks the achievement in the local Steam stats, and StoreStats then sends
        // the change to Steam, so each unlock is uploaded as soon as it happens.
        SteamUserStats.SetAchievement(id);
        SteamUserStats.StoreStats();
    }

    /// <summary>
    /// Safe to call every frame. Nothing happens until SteamManager reports it is initialized.
    /// </summary>
    public static void Tick()
    {
        if (!SteamManager.Initialized)
        {
            return;
        }

        if (!initialized)
        {
            gameID = new CGameID(SteamUtils.GetAppID());
            userStatsReceived = Callback<UserStatsReceived_t>.Create(UserStatsReceived);
            userStatsStored = Callback<UserStatsStored_t>.Create(UserStatsStored);
            userAchievementStored = Callback<UserAchievementStored_t>.Create(AchievementStored);

            initialized = true;
        }

        if (!requestSent)
        {
            // The return value only says whether the request was sent. The stats themselves arrive
            // later through UserStatsReceived.
            requestSent = SteamUserStats.RequestCurrentStats();
        }
    }

    /// <summary>
    /// Unlocks once the player has bought six or more companies.
    /// </summary>
    public static void CheckMonopolist(Player player)
    {
        if (!monopolist && player.CompaniesPurchased >= 6)
        {
            monopolist = true;
            SetAchievement("a_monopolist");
        }
    }

    /// <summary>
    /// The three tiers are separate ifs, so one call can unlock several. For example, a first call
    /// with 150000 unlocks both the 1000 and the 100000 tiers, but not the 1000000 tier.
    /// </summary>
    public static void CheckTransporter(long transported)
    {
        if (!transporter && transported >= 1000)
        {
            transporter = true;
            SetAchievement("a_transporter");
        }
        if (!publictransporter && transported >= 100000)
        {
            publictransporter = true;
            SetAchievement("a_publictransporter");
        }
        if (!masstransporter && transported >= 1000000)
        {
            masstransporter = true;
            SetAchievement("a_masstransporter");
        }
    }

    /// <summary>
    /// Same tiered pattern as CheckTransporter, with thresholds of 1000, 10000 and 100000.
    /// </summary>
    public static void CheckDeliverer(long transported)
    {
        if (!deliverer && transported >= 1000)
        {
            deliverer = true;
            SetAchievement("a_deliverer");
        }
        if (!federaldeliverer && transported >= 10000)
        {
            federaldeliverer = true;
            SetAchievement("a_federaldeliverer");
        }
        if (!heavytransport && transported >= 100000)
        {
            heavytransport = true;
            SetAchievement("a_heavytransport");
        }
    }

    /// <summary>
    /// Tiers at 20, 50 and 100 vehicles. A count of 60 unlocks the first two in one call.
    /// </summary>
    public static void CheckCarrier(int vehicleCount)
    {
        if (!carrier && vehicleCount >= 20)
        {
            carrier = true;
            SetAchievement("a_carrier");
        }
        if (!flagcarrier && vehicleCount >= 50)
        {
            flagcarrier = true;
            SetAchievement("a_flagcarrier");
        }
        if (!worldcarrier && vehicleCount >= 100)
        {
            worldcarrier = true;
            SetAchievement("a_worldcarrier");
        }
    }

    /// <summary>
    /// Unlocks for a connection listing ten or more stations. Repeated stations count each time
    /// they appear.
    /// </summary>
    public static void CheckGlobeTrotter(Connection connection)
    {
        if (!globetrotter && connection.Stations.Count >= 10)
        {
            globetrotter = true;
            SetAchievement("a_globetrotter");
        }
    }

    /// <summary>
    /// Unlocks when net worth reaches one billion.
    /// </summary>
    public static void CheckTycoon(Player player)
    {
        if (!tycoon && player.NetWorth >= 1000000000)
        {
            tycoon = true;
            SetAchievement("a_tycoon");
        }
    }

    /// <summary>
    /// Unlocks when the connection's first and last stations compare equal, meaning the route ends
    /// where it began.
    /// </summary>
    public static void CheckTravellingSalesman(Connection connection)
    {
        if (!travellingsalesman && connection.Stations[0] == connection.Stations[connection.Stations.Count - 1])
        {
            travellingsalesman = true;
            SetAchievement("a_travellingsalesman");
        }
    }

    /// <summary>
    /// Every vehicle type except the tutorial bus must be matched by at least one of the player's
    /// vehicles. For each type, the inner loop scans the fleet until it finds a match.
    /// </summary>
    public static void CheckVariedFleet(Player player)
    {
        if (!variedfleet)
        {
            foreach (VehicleType vehicleType in GameData.Data.Vehicles.Vehicles)
            {
                if (vehicleType.TutorialBus)
                {
                    continue;
                }

                bool owned = false;
                foreach (Vehicle vehicle in player.Vehicles)
                {
                    if (vehicle.VehicleType == vehicleType)
                    {
                        owned = true;
                        break;
                    }
                }

                if (!owned)
                {
                    // One missing type ends the check without unlocking. The next call starts over
                    // from the first type.
                    return;
                }
            }

            variedfleet = true;
            SetAchievement("a_variedfleet");
        }
    }

    /// <summary>
    /// Unlocks with no condition of its own, so the caller decides when it is earned.
    /// </summary>
    public static void OneToRuleThemAll()
    {
        if (!onetorulethemall)
        {
            onetorulethemall = true;
            SetAchievement("a_onetorulethemall");
        }
    }

    public static void CheckCampaign()
    {
        // Starting from Expert, the loop keeps whichever completed entry compares lowest. One
        // entry that ranks below Expert therefore caps the value used by every tier below.
        GameSettings.Difficulty highestCompletedDifficulty = GameSettings.Difficulty.Expert;

        foreach (GameSettings.Difficulty difficulty in MainMenu.CompletedMissions)
        {
            if (difficulty < highestCompletedDifficulty)
            {
                highestCompletedDifficulty = difficulty;
            }
        }

        // Each tier unlocks when that value compares at or above its difficulty. Because these are
        // independent ifs, one call can unlock several campaign tiers at once.
        if (!campaigneasy && highestCompletedDifficulty >= GameSettings.Difficulty.Easy)
        {
            campaigneasy = true;
            SetAchievement("a_campaigneasy");
        }
        if (!campaignmedium && highestCompletedDifficulty >= GameSettings.Difficulty.Normal)
        {
            campaignmedium = true;
            SetAchievement("a_campaignmedium");
        }
        if (!campaignhard && highestCompletedDifficulty >= GameSettings.Difficulty.Hard)
        {
            campaignhard = true;
            SetAchievement("a_campaignhard");
        }
        if (!campaignexpert && highestCompletedDifficulty >= GameSettings.Difficulty.Expert)
        {
            campaignexpert = true;
            SetAchievement("a_campaignexpert");
        }
    }
}
