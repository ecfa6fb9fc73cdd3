using UnityEngine;

/// <summary>
/// Asset holding the game's tuning values. Fields without an initializer, such as the stop times
/// and DebetInterestRatePercentage, are 0 unless the asset sets them.
/// </summary>
[CreateAssetMenu(fileName = "GameData", menuName = "GameData", order = 1)]
public class GameData : ScriptableObject
{
	public float GameMovingSpeedPerRealSec = .2f;	// in units per real-time seconds
	public float RealSecsPerGameDay = 6;			// Number of seconds in real time for one day in the game

	public int Money = 100000;                      // Money initially at the disposal of the player
	public int GlobalMoney = 1000000;				// Money in global mode
	
	public float ZoomMin = 1f;						// minimum zoom level
	public float ZoomMax = 1000f;					// maximum zoom level
	public float ZoomDefault = 100f;                // default zoom level
	public float ZoomTagBeginFadeOut = 600f;		// zoom level below which tags begin to fade out
	public float ZoomTagEndFadeOut = 650f;			// zoom level below which tags are completely faded out
	public float ZoomSpeed = 1f;
	public float ZoomLockDistance = 1000f;			// the distance below wich the camera is locked on a vehicle
	public float ZoomLockDistance2 = 300f;			// the distance below which the camera is locked if a vehicle overlay is open

	public float ZoomTextFadeDistanceStart = 1000f;	// zoom distance at which city text fades out
	public float ZoomTextFadeDistanceEnd = 1200f;	// zoom distance at which city text is no longer visible

	public float GlobalZoomMin = 1f;					// minimum zoom level
	public float GlobalZoomMax = 1000f;					// maximum zoom level
	public float GlobalZoomDefault = 100f;				// default zoom level
	public float GlobalZoomTagBeginFadeOut = 600f;		// zoom level below which tags begin to fade out
	public float GlobalZoomTagEndFadeOut = 650f;		// zoom level below which tags are completely faded out
	public float GlobalZoomSpeed = 1f;
	public float GlobalZoomLockDistance = 1000f;		// the distance below wich the camera is locked on a vehicle
	public float GlobalZoomLockDistance2 = 300f;		// the distance below which the camera is locked if a vehicle overlay is open

	public float GlobalZoomTextFadeDistanceStart = 1000f;	// zoom distance at which city text fades out
	public float GlobalZoomTextFadeDistanceEnd = 1200f;// zoom distance at which city text is no longer visible

	public float PlayerSimpleViewZoomDistance = 1000f;		// zoom distance for simple view of the the player
	public float CompetitionSimpleViewZoomDistance = 1000f; // zoom distance for simple view of the the competition

	public float ArrowMoveSpeed = 100f;				// speed at which the arrows move

	public long GlobalModeCityQuotaSmall = 10000;
	public long GlobalModeCityQuotaMedium = 10000;
	public long GlobalModeCityQuotaLarge = 10000;

	public float BusStopTimeRealSecs;
	public float TrainStopTimeRealSecs;
	public float PlaneStopTimeRealSecs;

	public float CargoTruckStopTimeRealSecs;
	public float CargoTrainStopTimeRealSecs;
	public float CargoPlaneStopTimeRealSecs;
	
	public DepotData RoadDepot;
	public DepotData RailDepot;
	public DepotData Hangar;
	public HubData Hub;

	public DemandData Demand;

	public DriversData BusDrivers;
	public DriversData TrainDrivers;
	public DriversData Pilots;

	public float VehicleDamagePerKm = .01f;
	public float VehicleIrreparableDamagePerKm = .005f;
	public float MinHpFactor = .4f;
	public float TowSpeed = 80.0f;
	public float TowCostFactorPerKm = 4.0f;

	public TagsData Tags;
	public EventsData Events;
	public VehicleTypes Vehicles;

	public int SmallCityLicenseCost = 1000;
	public int MediumCityLicenseCost = 5000;
	public int LargeCityLicenseCost = 15000;

	public float CountryLicenseCost = .9f;

	public int TrainsLicenceCost = 100000;
	public int PlanesLicenceCost = 500000;
	public float VehicleLicenceNetworthFactor = .9f;

	public LoanData Loan;

	public float MoneyChangeShowDuration = 5.0f;

	/// <summary>
	/// Every difficulty pair defaults to 1.0, so player and AI fuel prices differ only through
	/// values set in the asset.
	/// </summary>
	public float easyFuelPricePlayer = 1.0f;
	public float easyFuelPriceAi = 1.0f;
	public float normalFuelPricePlayer = 1.0f;
	public float normalFuelPriceAi = 1.0f;
	public float hardFuelPricePlayer = 1.0f;
	public float hardFuelPriceAi = 1.0f;
	public float expertFuelPricePlayer = 1.0f;
	public float expertFuelPriceAi = 1.0f;

	public DemandDetail DemandDetail;

	public long FreePlayGetRichGoal = 10000000;
	public long FreePlayMasterTransporter = 10000000;

	/// <summary>
	/// Min and Max both default to 2, so the range is a single value unless the asset widens it.
	/// </summary>
	public int BuyCompanyDelayDaysMin = 2;
	public int BuyCompanyDelayDaysMax = 2;
	public float BuyCompanyNetworthFactor = 1.0f;
	public float BuyCompanyNetworthDeltaFactor = 1.0f;
	public float BuyCompanyRandomFactorMin = .9f;
	public float BuyCompanyRandomFactorMax = 1.1f;

	public float VehicleSellingPriceFactor = .8f;
	public float VehicleUpgradeSellingPriceFactor = .6f;
	
	public float ScrapMoneyFactor = .5f;

	public float aiActionTimeEasyMin = 12f;
	public float aiActionTimeEasyMax = 16f;
	public float aiActionTimeNormalMin = 8f;
	public float aiActionTimeNormalMax = 12f;
	public float aiActionTimeHardMin = 2f;
	public float aiActionTimeHardMax = 4f;

	public ManagerData RoadManagerData;
	public ManagerData RailManagerData;
	public ManagerData AirManagerData;

	/// <summary>
	/// Maps a travel type to its manager asset. Any other enum value returns null, so callers must
	/// handle null.
	/// </summary>
	public ManagerData GetManagerData( TravelType travelType )
	{
		switch ( travelType )
		{
			case TravelType.Road:
				return RoadManagerData;
			case TravelType.Rail:
				return RailManagerData;
			case TravelType.Air:
				return AirManagerData;
			default:
				return null;
		}
	}

	public SubsidiaryData RoadSubsidiaryData;
	public SubsidiaryData RailSubsidiaryData;
	public SubsidiaryData AirSubsidiaryData;

	/// <summary>
	/// Same mapping as GetManagerData, for subsidiary assets. Unmatched travel types return null.
	/// </summary>
	public SubsidiaryData GetSubsidiaryData( TravelType travelType )
	{
		switch ( travelType )
		{
			case TravelType.Road:
				return RoadSubsidiaryData;
			case TravelType.Rail:
				return RailSubsidiaryData;
			case TravelType.Air:
				return AirSubsidiaryData;
			default:
				return null;
		}
	}

	public float HappyVehicleThreshold = .4f;

	public DirtyActions DirtyActions;

	public VictoryCondition GlobalModeVictoryCondition;

	public MissionData[] Missions;

	public float DebetInterestRatePercentage;

	public float CareerBestOpponentValue = .8f;

	/// <summary>
	/// Unity does not serialize static fields into the asset, so this must be assigned at runtime
	/// before anything reads GameData.Data.
	/// </summary>
	public static GameData Data;
}
