/*
 * Reads each option of the plugin once, in the constructor, from ArrestWarrant.ini under the
 * scripts folder, and exposes it as a read-only property. Each value comes from a SettingsFile
 * lookup by key and section, and the last argument is the default passed for that key. Some
 * properties are not read at all but derived from others once those are loaded: the larger
 * tracking range, whether guns count as illegal, and four flags saying whether any bumping,
 * driving, equipped-weapon or inventory-weapon alert value is positive. This class has no reload
 * path, so picking up edits to the file takes a new instance.
 */
using System.IO;
using GTA;

namespace ArrestWarrant
{
    /// <summary>
    /// Reads and holds the settings for the Arrest Warrant plugin.
    /// </summary>
    public class Settings
    {
        /// <summary>
        /// Every property has a private setter, so values are fixed once the constructor returns;
        /// other code can read them but not change them.
        /// </summary>
        public int TrackingRange_CopOnFoot { get; private set; }
        public int TrackingRange_CopInCar  { get; private set; }
        /// <summary>
        /// No ini key backs this property; the constructor fills it with the larger of the two
        /// tracking ranges above.
        /// </summary>
        public int MaxTrackingRange        { get; private set; }

        public int MaxTrackedCops              { get; private set; }
        /// <summary>
        /// All boolean options are read with GetValueBool, passing the default that applies to that
        /// key.
        /// </summary>
        public bool PreventCopDeletion         { get; private set; }

        public bool AlertIndicatorsOnCops      { get; private set; }
        public bool AlertIndicatorsOnMap       { get; private set; }
        public bool InvestigatingCopsAlwaysOnMap { get; private set; }
        public bool AlertIndicatorsFlash       { get; private set; }
        public float AlertIndicatorSize_Foot   { get; private set; }
        public float AlertIndicatorSize_Vehicle{ get; private set; }

        public int   AlertDrainPerSec         { get; private set; }
        public int   MinAlertAfterInvestigation { get; private set; }

        /// <summary>
        /// Holds seven entries indexed by star count from zero to six, so index 0 is the no-stars
        /// multiplier and index 6 the six-stars one. StarNotoriety and BribeCost use a different
        /// offset, where index 0 means one star.
        /// </summary>
        public float[] OverallAlertMultipliers { get; private set; }
        /// <summary>
        /// The three agency multipliers are kept apart from the per-star array and read from the
        /// same section.
        /// </summary>
        public float OverallAlertMultiplier_FBI  { get; private set; }
        public float OverallAlertMultiplier_NOOSE { get; private set; }
        public float OverallAlertMultiplier_LSD  { get; private set; }

        public int ClimbingAlert               { get; private set; }
        public int JumpingAlert                { get; private set; }
        public int BumpingCivilianAlert        { get; private set; }
        public int BumpingCopAlert             { get; private set; }
        /// <summary>
        /// This is a yes/no switch, while Driving_FullAlertWanted below is read as an integer.
        /// </summary>
        public bool Bumping_FullAlertWanted    { get; private set; }
        public float SeeCopRunAlert            { get; private set; }

        public int Driving_RanLight            { get; private set; }
        public int Driving_Speeding            { get; private set; }
        public int Driving_SpeedingOffRoad     { get; private set; }
        public int Driving_WrongWay            { get; private set; }
        public int Driving_HitPerson           { get; private set; }
        public int Driving_HitCar              { get; private set; }
        public int Driving_HitWall             { get; private set; }
        public int Driving_HitObject           { get; private set; }
        public int Driving_HeavyCarDamage      { get; private set; }
        public int Driving_SpeedLimit          { get; private set; }
        public int Driving_SpeedLimitOffRoad   { get; private set; }
        /// <summary>
        /// Read as an integer with a default of 35, unlike the boolean Bumping_FullAlertWanted.
        /// </summary>
        public int Driving_FullAlertWanted     { get; private set; }

        public int HighAlert_SecsPerStar       { get; private set; }
        public bool HighAlert_OnlyIfIdentified { get; private set; }

        public float RunningAlertMultiplier    { get; private set; }

        public int Driving_EmergencyVehicle    { get; private set; }
        public int LargeGunAlert               { get; private set; }
        public int MediumGunAlert              { get; private set; }
        public int SmallGunAlert               { get; private set; }
        public int ExplosiveAlert              { get; private set; }
        public int KnifeAlert                  { get; private set; }
        public int OtherMeleeAlert             { get; private set; }
        public int InventoryLargeGunAlert      { get; private set; }
        public int InventoryMediumGunAlert     { get; private set; }
        public int InventorySmallGunAlert      { get; private set; }
        public int InventoryExplosiveAlert     { get; private set; }
        public int InventoryKnifeAlert         { get; private set; }
        public int InventoryOtherMeleeAlert    { get; private set; }

        public int IdentifiedAlert             { get; private set; }
        /// <summary>
        /// Filled from the ini key NotoriousAndFacingAlert, so renaming this property leaves the
        /// key the file must use unchanged.
        /// </summary>
        public int NotoriousFaceAlert          { get; private set; }
        /// <summary>
        /// Filled from the ini key StandingFaceToFaceAlert, not from a key with the property's own
        /// name.
        /// </summary>
        public int FaceToFaceAlert             { get; private set; }
        public int Weight_LowNotoriety         { get; private set; }
        public int Weight_LowNotorietySlowFar  { get; private set; }
        public int Weight_FarFacingAway        { get; private set; }
        public int Weight_CrowdPerPerson       { get; private set; }
        public int Weight_CrowdMinSize         { get; private set; }
        public float Weight_CrowdRange         { get; private set; }
        public int Weight_InCover              { get; private set; }
        public int Weight_Vehicle              { get; private set; }
        public int Weight_Bike                 { get; private set; }
        public int Weight_VehicleMoving        { get; private set; }
        public int Weight_BikeMoving           { get; private set; }
        public int Weight_Night                { get; private set; }
        public int Weight_Rain                 { get; private set; }

        public bool OnArrest_ClearWarrant           { get; private set; }
        public bool OnChaseDeath_ClearWarrant       { get; private set; }
        public bool OnChaseDeath_ConfiscateWeapons  { get; private set; }
        public bool OnChaseDeath_HighAlert          { get; private set; }
        public bool OnChaseDeath_AddCrimes          { get; private set; }

		/// <summary>
		/// No ini key backs this; it is true when at least one of the four spot chances below is
		/// greater than zero.
		/// </summary>
		public int GrayStarsSecs             { get; private set; }
		public bool GunsAreIllegal           { get; private set; }
        public int SpotChancePerSec_LargeGun { get; private set; }
        public int SpotChancePerSec_MediumGun{ get; private set; }
        public int SpotChancePerSec_SmallGun { get; private set; }
        public int SpotChancePerSec_Explosive{ get; private set; }
        public float SpotChancePerSec_AimingMultiplier  { get; private set; }

        public int StarsToRecognizeFace        { get; private set; }
        public int StarsToRecognizeVehicle     { get; private set; }
        public float FaceID_ChanceMultiplier   { get; private set; }
        public float VehicleID_ChanceMultiplier{ get; private set; }
        public int FaceID_MinSecs              { get; private set; }
        public int VehicleID_MinSecs           { get; private set; }
        public bool NewStarsInstantID          { get; private set; }

        public float Investigation_WalkSpeed    { get; private set; }
        public float Investigation_RunSpeed     { get; private set; }
        public float Investigation_FatCopRunSpeed { get; private set; }
        public int Investigation_YellowAlertRange { get; private set; }
        public int Investigation_RedAlertRange  { get; private set; }
        public int Investigation_WatchSeconds   { get; private set; }
        public int Investigation_PatienceSeconds{ get; private set; }
        public int Investigation_SearchGuesses  { get; private set; }

        public bool DisablePoliceRadio             { get; private set; }

        public int StolenVehicle_ReportChancePerSec{ get; private set; }
        public int CarjackedVehicle_MinSecs    { get; private set; }
        public int CarjackedVehicle_MaxSecs    { get; private set; }
        public int ParkedVehicle_MinSecs       { get; private set; }
        public int ParkedVehicle_MaxSecs       { get; private set; }

        public bool AlwaysShowStars                { get; private set; }
        public int ShowStarsSeconds                { get; private set; }

        public float WarrantStars_Size             { get; private set; }
        public float WarrantStars_PositionX        { get; private set; }
        public float WarrantStars_PositionY        { get; private set; }

        public bool WarrantStars_ShowDuringChase   { get; private set; }
        public bool WarrantStars_ShowWhileIDed     { get; private set; }
        public bool WarrantStars_ShowDuringHighAlert { get; private set; }
        public bool WarrantStars_HideWhenZero      { get; private set; }

        public float VehicleStars_Size             { get; private set; }
        public float VehicleStars_PositionX        { get; private set; }
        public float VehicleStars_PositionY        { get; private set; }

        public bool VehicleStars_ShowWhileDriving  { get; private set; }
        public bool VehicleStars_HideWhenZero      { get; private set; }

        public bool PlayMusic_CrimeAdded           { get; private set; }
        public bool PlayMusic_CrimeRemoved         { get; private set; }

        /// <summary>
        /// Filled from the ini key MessageSeconds rather than MsgSeconds.
        /// </summary>
        public int MsgSeconds                      { get; private set; }
        public bool ShowMsg_GrayStarsCountdown     { get; private set; }
        public bool ShowMsg_Identified             { get; private set; }
        public bool ShowMsg_CrimeAdded             { get; private set; }
        public bool ShowMsg_CrimeSpotted           { get; private set; }
        public bool ShowLongRecklessMsg            { get; private set; }
        public bool ShowMsg_VehicleIdentified      { get; private set; }
        public bool ShowMsg_VehicleStolen          { get; private set; }
        
        /// <summary>
        /// Six entries where index 0 is one star and index 5 is six stars, so a star count n maps
        /// to index n - 1.
        /// </summary>
        public int[] StarNotoriety                 { get; private set; }

        public bool  EnableBribes                  { get; private set; }
        public bool  MeetContactToBribe            { get; private set; }
        /// <summary>
        /// Same one-star-at-index-0 layout as StarNotoriety. Any entry above 999999999 is lowered
        /// to that cap after reading.
        /// </summary>
        public int[] BribeCost                     { get; private set; }

		/// <summary>
		/// Key bindings are read with GetValueKey into System.Windows.Forms.Keys values, each with
		/// a default key.
		/// </summary>
		public System.Windows.Forms.Keys ShowStarsKey      { get; private set; }
		public System.Windows.Forms.Keys SurrenderKey      { get; private set; }
		public System.Windows.Forms.Keys BribeKey          { get; private set; }
		public System.Windows.Forms.Keys NextBribeKey      { get; private set; }
		public System.Windows.Forms.Keys PrevBribeKey      { get; private set; }
		public System.Windows.Forms.Keys AddBribeKey       { get; private set; }
		public System.Windows.Forms.Keys RemoveBribeKey    { get; private set; }
		public System.Windows.Forms.Keys ResetBribeKey     { get; private set; }
		public System.Windows.Forms.Keys ModToggleModifierKey  { get; private set; }

        /// <summary>
        /// These four flags are computed at the end of the constructor from alert values loaded
        /// earlier. They are not updated if those values change later.
        /// </summary>
        public bool BumpingPeopleAlertsCops    { get; private set; }
        public bool RecklessDrivingAlertsCops  { get; private set; }
        public bool EquippedWeaponAlertsCops   { get; private set; }
        public bool InventoryWeaponsAlertCops  { get; private set; }

		/// <summary>
		/// Does all of the loading. The file is opened and loaded first, then the values are read
		/// section by section. Derived values are computed only after the values they depend on
		/// have been read.
		/// </summary>
		public Settings()
		{
			// The path is relative, so it is resolved against the process's current working
			// directory, not against the location of this assembly.
			SettingsFile settings = SettingsFile.Open(Path.Combine("scripts", "ArrestWarrant.ini"));
			// Load runs before any GetValue call, so every lookup below reads the loaded contents.
			settings.Load();

            // COP TRACKING:
			TrackingRange_CopOnFoot = settings.GetValueInteger("TrackingRange_CopOnFoot", "COP TRACKING", 250);
			TrackingRange_CopInCar  = settings.GetValueInteger("TrackingRange_CopInCar", "COP TRACKING", 300);
			// Takes the larger of the two ranges. With the defaults, 250 on foot and 300 in a car,
			// the result is 300. If both are equal, the in-car value is chosen, which makes no
			// difference.
			MaxTrackingRange        = (TrackingRange_CopOnFoot > TrackingRange_CopInCar)
                                        ? TrackingRange_CopOnFoot : TrackingRange_CopInCar;

            // Whole-number options are read with GetValueInteger. Nothing here checks a range, so
            // zero or negative values are stored as given.
            MaxTrackedCops          = settings.GetValueInteger("MaxTrackedCops", "COP TRACKING", 25);
            PreventCopDeletion      = settings.GetValueBool("PreventCopDeletion", "COP TRACKING", true);

            // ALERT INDICATORS:
            AlertIndicatorsOnCops   = settings.GetValueBool("AlertIndicatorsOnCops", "ALERT INDICATORS", true);
			AlertIndicatorsOnMap    = settings.GetValueBool("AlertIndicatorsOnMap", "ALERT INDICATORS", true);
            // This switch and the other indicator switches are read independently, and nothing
            // here ties one to another.
            InvestigatingCopsAlwaysOnMap = settings.GetValueBool("InvestigatingCopsAlwaysOnMap", "ALERT INDICATORS", false);
			AlertIndicatorsFlash    = settings.GetValueBool("AlertIndicatorsFlash", "ALERT INDICATORS", true);
			AlertIndicatorSize_Foot = settings.GetValueFloat("AlertIndicatorSize_Foot", "ALERT INDICATORS", 0.75f);
			AlertIndicatorSize_Vehicle = settings.GetValueFloat("AlertIndicatorSize_Vehicle", "ALERT INDICATORS", 1.0f);

            // UNWEIGHTED ALERT EVENTS:
			AlertDrainPerSec        = settings.GetValueInteger("AlertDrainPerSec", "UNWEIGHTED ALERT EVENTS", 1);
			// The section names passed as second argument, here UNWEIGHTED ALERT EVENTS, must
			// match the ini section headers for the key to be found.
			MinAlertAfterInvestigation = settings.GetValueInteger("MinAlertAfterInvestigation", "UNWEIGHTED ALERT EVENTS", 20);

			// The array is allocated before filling because a property-backed array cannot be
			// indexed until it exists; its length of seven matches the seven keys read below.
			OverallAlertMultipliers = new float[7];
            OverallAlertMultipliers[0] = settings.GetValueFloat("OverallAlertMultiplier_NoStars", "UNWEIGHTED ALERT EVENTS", 1.0f);
            OverallAlertMultipliers[1] = settings.GetValueFloat("OverallAlertMultiplier_OneStar", "UNWEIGHTED ALERT EVENTS", 1.0f);
            OverallAlertMultipliers[2] = settings.GetValueFloat("OverallAlertMultiplier_TwoStars", "UNWEIGHTED ALERT EVENTS", 1.0f);
            OverallAlertMultipliers[3] = settings.GetValueFloat("OverallAlertMultiplier_ThreeStars", "UNWEIGHTED ALERT EVENTS", 1.0f);
            OverallAlertMultipliers[4] = settings.GetValueFloat("OverallAlertMultiplier_FourStars", "UNWEIGHTED ALERT EVENTS", 1.0f);
            OverallAlertMultipliers[5] = settings.GetValueFloat("OverallAlertMultiplier_FiveStars", "UNWEIGHTED ALERT EVENTS", 1.0f);
            OverallAlertMultipliers[6] = settings.GetValueFloat("OverallAlertMultiplier_SixStars", "UNWEIGHTED ALERT EVENTS", 1.0f);
            // Default agency multipliers are 0.75, 0.5 and 0.75, each read as a float.
            OverallAlertMultiplier_FBI  = settings.GetValueFloat("OverallAlertMultiplier_FBI", "UNWEIGHTED ALERT EVENTS", 0.75f);
            OverallAlertMultiplier_NOOSE= settings.GetValueFloat("OverallAlertMultiplier_NOOSE", "UNWEIGHTED ALERT EVENTS", 0.5f);
            OverallAlertMultiplier_LSD  = settings.GetValueFloat("OverallAlertMultiplier_LSD", "UNWEIGHTED ALERT EVENTS", 0.75f);

			ClimbingAlert       = settings.GetValueInteger("ClimbingAlert", "UNWEIGHTED ALERT EVENTS", 5);
			JumpingAlert        = settings.GetValueInteger("JumpingAlert", "UNWEIGHTED ALERT EVENTS", 5);
			BumpingCivilianAlert= settings.GetValueInteger("BumpingCivilianAlert", "UNWEIGHTED ALERT EVENTS", 10);
			BumpingCopAlert     = settings.GetValueInteger("BumpingCopAlert", "UNWEIGHTED ALERT EVENTS", 25);
			Bumping_FullAlertWanted = settings.GetValueBool("Bumping_FullAlertWanted", "UNWEIGHTED ALERT EVENTS", true);
			// Read as a float with a default of 0.15, unlike the integer alert values around it.
			SeeCopRunAlert      = settings.GetValueFloat("SeeCopRunAlert", "UNWEIGHTED ALERT EVENTS", 0.15f);

			// Each driving alert here also feeds RecklessDrivingAlertsCops at the end of the
			// constructor, except Driving_SpeedLimit, Driving_SpeedLimitOffRoad and
			// Driving_FullAlertWanted.
			Driving_RanLight    = settings.GetValueInteger("Driving_RanLight", "UNWEIGHTED ALERT EVENTS", 50);
			Driving_Speeding    = settings.GetValueInteger("Driving_Speeding", "UNWEIGHTED ALERT EVENTS", 30);
			Driving_SpeedingOffRoad = settings.GetValueInteger("Driving_SpeedingOffRoad", "UNWEIGHTED ALERT EVENTS", 10);
			Driving_WrongWay    = settings.GetValueInteger("Driving_WrongWay", "UNWEIGHTED ALERT EVENTS", 20);
			Driving_HitPerson   = settings.GetValueInteger("Driving_HitPerson", "UNWEIGHTED ALERT EVENTS", 50);
			Driving_HitCar      = settings.GetValueInteger("Driving_HitCar", "UNWEIGHTED ALERT EVENTS", 50);
			Driving_HitWall     = settings.GetValueInteger("Driving_HitWall", "UNWEIGHTED ALERT EVENTS", 5);
			Driving_HitObject   = settings.GetValueInteger("Driving_HitObject", "UNWEIGHTED ALERT EVENTS", 15);
			Driving_HeavyCarDamage = settings.GetValueInteger("Driving_HeavyCarDamage", "UNWEIGHTED ALERT EVENTS", 2);
			Driving_SpeedLimit  = settings.GetValueInteger("Driving_SpeedLimit", "UNWEIGHTED ALERT EVENTS", 30);
			Driving_SpeedLimitOffRoad = settings.GetValueInteger("Driving_SpeedLimitOffRoad", "UNWEIGHTED ALERT EVENTS", 8);
			Driving_FullAlertWanted = settings.GetValueInteger("Driving_FullAlertWanted", "UNWEIGHTED ALERT EVENTS", 35);

            // HighAlert_SecsPerStar defaults to 60 and HighAlert_OnlyIfIdentified to false.
            HighAlert_SecsPerStar = settings.GetValueInteger("HighAlert_SecsPerStar", "UNWEIGHTED ALERT EVENTS", 60);
            HighAlert_OnlyIfIdentified = settings.GetValueBool("HighAlert_OnlyIfIdentified", "UNWEIGHTED ALERT EVENTS", false);

            // WEIGHTED ALERT EVENTS:
			RunningAlertMultiplier = settings.GetValueFloat("RunningAlertMultiplier", "WEIGHTED ALERT EVENTS", 1.0f);

			// Driving_EmergencyVehicle is read in the weighted section, and the derived
			// reckless-driving flag does not check it.
			Driving_EmergencyVehicle = settings.GetValueInteger("Driving_EmergencyVehicle", "WEIGHTED ALERT EVENTS", 35);
			LargeGunAlert       = settings.GetValueInteger("LargeGunAlert", "WEIGHTED ALERT EVENTS", 30);
			MediumGunAlert      = settings.GetValueInteger("MediumGunAlert", "WEIGHTED ALERT EVENTS", 25);
			SmallGunAlert       = settings.GetValueInteger("SmallGunAlert", "WEIGHTED ALERT EVENTS", 20);
			ExplosiveAlert      = settings.GetValueInteger("ExplosiveAlert", "WEIGHTED ALERT EVENTS", 20);
			KnifeAlert          = settings.GetValueInteger("KnifeAlert", "WEIGHTED ALERT EVENTS", 20);
			OtherMeleeAlert     = settings.GetValueInteger("OtherMeleeAlert", "WEIGHTED ALERT EVENTS", 5);
			// All six inventory alerts default to 0, so with an unedited file
			// InventoryWeaponsAlertCops comes out false.
			InventoryLargeGunAlert = settings.GetValueInteger("InventoryLargeGunAlert", "WEIGHTED ALERT EVENTS", 0);
			InventoryMediumGunAlert = settings.GetValueInteger("InventoryMediumGunAlert", "WEIGHTED ALERT EVENTS", 0);
			InventorySmallGunAlert  = settings.GetValueInteger("InventorySmallGunAlert", "WEIGHTED ALERT EVENTS", 0);
			InventoryExplosiveAlert = settings.GetValueInteger("InventoryExplosiveAlert", "WEIGHTED ALERT EVENTS", 0);
			InventoryKnifeAlert     = settings.GetValueInteger("InventoryKnifeAlert", "WEIGHTED ALERT EVENTS", 0);
			InventoryOtherMeleeAlert = settings.GetValueInteger("InventoryOtherMeleeAlert", "WEIGHTED ALERT EVENTS", 0);

			IdentifiedAlert     = settings.GetValueInteger("IdentifiedAlert", "WEIGHTED ALERT EVENTS", 25);
			// The assignments here use ini key names that differ from the property names:
			// StandingFaceToFaceAlert and NotoriousAndFacingAlert.
			FaceToFaceAlert     = settings.GetValueInteger("StandingFaceToFaceAlert", "WEIGHTED ALERT EVENTS", 10);
			NotoriousFaceAlert  = settings.GetValueInteger("NotoriousAndFacingAlert", "WEIGHTED ALERT EVENTS", 5);

            // Most weight defaults here are negative, from -3 to -15. The two Crowd entries break
            // the pattern: Weight_CrowdMinSize defaults to 2, and Weight_CrowdRange is a float
            // defaulting to 4.0.
            Weight_LowNotoriety     = settings.GetValueInteger("Weight_LowNotoriety", "WEIGHTED ALERT EVENTS", -10);
            Weight_LowNotorietySlowFar = settings.GetValueInteger("Weight_LowNotorietySlowFar", "WEIGHTED ALERT EVENTS", -15);
            Weight_FarFacingAway    = settings.GetValueInteger("Weight_FarFacingAway", "WEIGHTED ALERT EVENTS", -5);
            Weight_CrowdPerPerson   = settings.GetValueInteger("Weight_CrowdPerPerson", "WEIGHTED ALERT EVENTS", -3);
            Weight_CrowdMinSize     = settings.GetValueInteger("Weight_CrowdMinSize", "WEIGHTED ALERT EVENTS", 2);
            // Weight_CrowdRange is the only float in this block, so it uses GetValueFloat.
            Weight_CrowdRange       = settings.GetValueFloat("Weight_CrowdRange", "WEIGHTED ALERT EVENTS", 4.0f);
            Weight_InCover          = settings.GetValueInteger("Weight_InCover", "WEIGHTED ALERT EVENTS", -5);
            Weight_Vehicle          = settings.GetValueInteger("Weight_Vehicle", "WEIGHTED ALERT EVENTS", -10);
            Weight_Bike             = settings.GetValueInteger("Weight_Bike", "WEIGHTED ALERT EVENTS", -5);
            Weight_VehicleMoving    = settings.GetValueInteger("Weight_VehicleMoving", "WEIGHTED ALERT EVENTS", -15);
            Weight_BikeMoving       = settings.GetValueInteger("Weight_BikeMoving", "WEIGHTED ALERT EVENTS", -10);
            Weight_Night            = settings.GetValueInteger("Weight_Night", "WEIGHTED ALERT EVENTS", -5);
            Weight_Rain             = settings.GetValueInteger("Weight_Rain", "WEIGHTED ALERT EVENTS", -5);
            
            // COP BEHAVIOR:
            OnArrest_ClearWarrant         = settings.GetValueBool("OnArrest_ClearWarrant", "COP BEHAVIOR", true);
            // The four chase-death switches are read independently; two default to true and two to
            // false.
            OnChaseDeath_ClearWarrant     = settings.GetValueBool("OnChaseDeath_ClearWarrant", "COP BEHAVIOR", true);
            OnChaseDeath_ConfiscateWeapons= settings.GetValueBool("OnChaseDeath_ConfiscateWeapons", "COP BEHAVIOR", true);
            OnChaseDeath_HighAlert        = settings.GetValueBool("OnChaseDeath_HighAlert", "COP BEHAVIOR", false);
            OnChaseDeath_AddCrimes        = settings.GetValueBool("OnChaseDeath_AddCrimes", "COP BEHAVIOR", false);

            // GrayStarsSecs is read here under COP BEHAVIOR, although it is declared next to
            // GunsAreIllegal.
            GrayStarsSecs      = settings.GetValueInteger("GrayStarsSecs", "COP BEHAVIOR", 60);
            SpotChancePerSec_LargeGun = settings.GetValueInteger("SpotChancePerSec_LargeGun", "COP BEHAVIOR", 40);
            SpotChancePerSec_MediumGun= settings.GetValueInteger("SpotChancePerSec_MediumGun", "COP BEHAVIOR", 25);
            SpotChancePerSec_SmallGun = settings.GetValueInteger("SpotChancePerSec_SmallGun", "COP BEHAVIOR", 15);
            SpotChancePerSec_Explosive= settings.GetValueInteger("SpotChancePerSec_Explosive", "COP BEHAVIOR", 15);
            // The aiming multiplier is a float defaulting to 1.5. It is not part of the
            // GunsAreIllegal check below.
            SpotChancePerSec_AimingMultiplier = settings.GetValueFloat("SpotChancePerSec_AimingMultiplier", "COP BEHAVIOR", 1.5f);
            // Derived once after the four spot chances are read. With the defaults 40, 25, 15 and
            // 15, the result is true. Setting all four to 0, or to any non-positive values, makes
            // it false.
            GunsAreIllegal = SpotChancePerSec_LargeGun > 0 || SpotChancePerSec_MediumGun > 0 || SpotChancePerSec_SmallGun > 0 || SpotChancePerSec_Explosive > 0;

            // Both recognition thresholds default to 3 and are stored as given.
            StarsToRecognizeFace = settings.GetValueInteger("StarsToRecognizeFace", "COP BEHAVIOR", 3);
            StarsToRecognizeVehicle= settings.GetValueInteger("StarsToRecognizeVehicle", "COP BEHAVIOR", 3);
            FaceID_ChanceMultiplier= settings.GetValueFloat("FaceID_ChanceMultiplier", "COP BEHAVIOR", 1.0f);
            VehicleID_ChanceMultiplier= settings.GetValueFloat("VehicleID_ChanceMultiplier", "COP BEHAVIOR", 1.0f);
            FaceID_MinSecs     = settings.GetValueInteger("FaceID_MinSecs", "COP BEHAVIOR", 2);
            VehicleID_MinSecs  = settings.GetValueInteger("VehicleID_MinSecs", "COP BEHAVIOR", 5);
            NewStarsInstantID  = settings.GetValueBool("NewStarsInstantID", "COP BEHAVIOR", true);

            // The three speeds are floats with defaults 1.4, 0.9 and 1.25.
            Investigation_WalkSpeed       = settings.GetValueFloat("Investigation_WalkSpeed", "COP BEHAVIOR", 1.4f);
            Investigation_RunSpeed        = settings.GetValueFloat("Investigation_RunSpeed", "COP BEHAVIOR", 0.9f);
            Investigation_FatCopRunSpeed  = settings.GetValueFloat("Investigation_FatCopRunSpeed", "COP BEHAVIOR", 1.25f);
            // Yellow and red ranges are read separately, with defaults 10 and 5. Nothing here
            // checks one against the other.
            Investigation_YellowAlertRange= settings.GetValueInteger("Investigation_YellowAlertRange", "COP BEHAVIOR", 10);
            Investigation_RedAlertRange   = settings.GetValueInteger("Investigation_RedAlertRange", "COP BEHAVIOR", 5);
            Investigation_WatchSeconds    = settings.GetValueInteger("Investigation_WatchSeconds", "COP BEHAVIOR", 15);
            Investigation_PatienceSeconds = settings.GetValueInteger("Investigation_PatienceSeconds", "COP BEHAVIOR", 120);
            Investigation_SearchGuesses   = settings.GetValueInteger("Investigation_SearchGuesses", "COP BEHAVIOR", 3);

            // Read under COP BEHAVIOR with a default of true.
            DisablePoliceRadio = settings.GetValueBool("DisablePoliceRadio", "COP BEHAVIOR", true);

            // THEFT REPORTING:
            StolenVehicle_ReportChancePerSec= settings.GetValueInteger("StolenVehicle_ReportChancePerSec", "THEFT REPORTING", 2);
            // Minimum and maximum values are read independently, with defaults 30/120 for
            // carjacked and 120/150 for parked vehicles. Their order is not checked here.
            CarjackedVehicle_MinSecs   = settings.GetValueInteger("CarjackedVehicle_MinSecs", "THEFT REPORTING", 30);
            CarjackedVehicle_MaxSecs   = settings.GetValueInteger("CarjackedVehicle_MaxSecs", "THEFT REPORTING", 120);
            ParkedVehicle_MinSecs      = settings.GetValueInteger("ParkedVehicle_MinSecs", "THEFT REPORTING", 120);
            ParkedVehicle_MaxSecs      = settings.GetValueInteger("ParkedVehicle_MaxSecs", "THEFT REPORTING", 150);
            
            // HUD:
            AlwaysShowStars = settings.GetValueBool("AlwaysShowStars", "HUD", false);
            // AlwaysShowStars decides whether the four show-while flags are read. When it is true,
            // none of those four keys are looked up in the file.
            if (AlwaysShowStars)
            {
                // The chained assignment sets three flags to false. WarrantStars_ShowDuringChase
                // is not assigned on this path, so it keeps the false default of an unset bool.
                WarrantStars_ShowWhileIDed = WarrantStars_ShowDuringHighAlert =
                VehicleStars_ShowWhileDriving = false;
            }
            else
            {
                // These four lookups run only when AlwaysShowStars is false; each defaults to
                // true.
                WarrantStars_ShowDuringChase = settings.GetValueBool("WarrantStars_ShowDuringChase", "HUD", true);
                WarrantStars_ShowWhileIDed   = settings.GetValueBool("WarrantStars_ShowWhileIDed", "HUD", true);
                WarrantStars_ShowDuringHighAlert = settings.GetValueBool("WarrantStars_ShowDuringHighAlert", "HUD", true);
                VehicleStars_ShowWhileDriving= settings.GetValueBool("VehicleStars_ShowWhileDriving", "HUD", true);
            }
            // The hide-when-zero flags and ShowStarsSeconds are read whatever AlwaysShowStars
            // holds.
            WarrantStars_HideWhenZero    = settings.GetValueBool("WarrantStars_HideWhenZero", "HUD", true);
            VehicleStars_HideWhenZero    = settings.GetValueBool("VehicleStars_HideWhenZero", "HUD", true);
            ShowStarsSeconds           = settings.GetValueInteger("ShowStarsSeconds", "HUD", 4);

            // Size defaults to 1.0 and both position offsets to 0.0 for the warrant stars; the
            // vehicle stars below use the same defaults.
            WarrantStars_Size          = settings.GetValueFloat("WarrantStars_Size", "HUD", 1.0f);
            WarrantStars_PositionX     = settings.GetValueFloat("WarrantStars_PositionX", "HUD", 0.0f);
            WarrantStars_PositionY     = settings.GetValueFloat("WarrantStars_PositionY", "HUD", 0.0f);

            VehicleStars_Size          = settings.GetValueFloat("VehicleStars_Size", "HUD", 1.0f);
            VehicleStars_PositionX     = settings.GetValueFloat("VehicleStars_PositionX", "HUD", 0.0f);
            VehicleStars_PositionY     = settings.GetValueFloat("VehicleStars_PositionY", "HUD", 0.0f);

            // The two music switches are read from the HUD section and default to true.
            PlayMusic_CrimeAdded       = settings.GetValueBool("PlayMusic_CrimeAdded", "HUD", true);
            PlayMusic_CrimeRemoved     = settings.GetValueBool("PlayMusic_CrimeRemoved", "HUD", true);

            // MsgSeconds is filled from the key MessageSeconds; renaming the property does not
            // change the key the file needs.
            MsgSeconds                 = settings.GetValueInteger("MessageSeconds", "HUD", 4);
            // Only the gray-stars countdown message defaults to off; every other message switch
            // defaults to on.
            ShowMsg_GrayStarsCountdown = settings.GetValueBool("ShowMsg_GrayStarsCountdown", "HUD", false);
            ShowMsg_Identified         = settings.GetValueBool("ShowMsg_Identified", "HUD", true);
            ShowMsg_CrimeAdded         = settings.GetValueBool("ShowMsg_CrimeAdded", "HUD", true);
            ShowMsg_CrimeSpotted       = settings.GetValueBool("ShowMsg_CrimeSpotted", "HUD", true);
            ShowLongRecklessMsg        = settings.GetValueBool("ShowLongRecklessMsg", "HUD", true);
            ShowMsg_VehicleIdentified  = settings.GetValueBool("ShowMsg_VehicleIdentified", "HUD", true);
            ShowMsg_VehicleStolen      = settings.GetValueBool("ShowMsg_VehicleStolen", "HUD", true);

            // NOTORIETY:
            StarNotoriety = new int[6];
            // Index 0 is the one-star threshold, which defaults to 1. The defaults rise through
            // 30, 150, 500 and 2000 to 5000 at index 5, but nothing here checks that user values
            // rise.
            StarNotoriety[0]           = settings.GetValueInteger("Notoriety_OneStar", "NOTORIETY", 1);
            StarNotoriety[1]           = settings.GetValueInteger("Notoriety_TwoStars", "NOTORIETY", 30);
            StarNotoriety[2]           = settings.GetValueInteger("Notoriety_ThreeStars", "NOTORIETY", 150);
            StarNotoriety[3]           = settings.GetValueInteger("Notoriety_FourStars", "NOTORIETY", 500);
            StarNotoriety[4]           = settings.GetValueInteger("Notoriety_FiveStars", "NOTORIETY", 2000);
            StarNotoriety[5]           = settings.GetValueInteger("Notoriety_SixStars", "NOTORIETY", 5000);

            // BRIBES:
            EnableBribes               = settings.GetValueBool("EnableBribes", "BRIBES", true);
            // MeetContactToBribe is read whatever EnableBribes holds.
            MeetContactToBribe         = settings.GetValueBool("MeetContactToBribe", "BRIBES", true);
            // Six costs with one star at index 0, matching the StarNotoriety layout rather than
            // the seven-entry OverallAlertMultipliers.
            BribeCost = new int[6];
            BribeCost[0]               = settings.GetValueInteger("BribeCost_OneStar", "BRIBES", 1000);
            BribeCost[1]               = settings.GetValueInteger("BribeCost_TwoStars", "BRIBES", 10000);
            BribeCost[2]               = settings.GetValueInteger("BribeCost_ThreeStars", "BRIBES", 100000);
            BribeCost[3]               = settings.GetValueInteger("BribeCost_FourStars", "BRIBES", 200000);
            BribeCost[4]               = settings.GetValueInteger("BribeCost_FiveStars", "BRIBES", 400000);
            BribeCost[5]               = settings.GetValueInteger("BribeCost_SixStars", "BRIBES", 800000);
            // The loop runs over all six entries after they are read, so user values are capped
            // too, not only the defaults. For example, 1500000000 becomes 999999999, while 800000
            // stays unchanged. Values below the cap, negative ones included, are left as read.
            for (int i = 0; i < 6; i++)
            {
                if (BribeCost[i] > 999999999) BribeCost[i] = 999999999;
            }
            
            // KEYS:
            ShowStarsKey           = settings.GetValueKey("ShowStarsKey", "KEYS", System.Windows.Forms.Keys.NumPad0);
            // Defaults are F1 for surrender, NumPad keys 5, 6, 4, 8 and 2 for the bribe controls,
            // and Delete for resetting the bribe.
            SurrenderKey           = settings.GetValueKey("SurrenderKey", "KEYS", System.Windows.Forms.Keys.F1);
            BribeKey               = settings.GetValueKey("BribeKey", "KEYS", System.Windows.Forms.Keys.NumPad5);
            NextBribeKey           = settings.GetValueKey("NextBribeKey", "KEYS", System.Windows.Forms.Keys.NumPad6);
            PrevBribeKey           = settings.GetValueKey("PrevBribeKey", "KEYS", System.Windows.Forms.Keys.NumPad4);
            AddBribeKey            = settings.GetValueKey("AddBribeKey", "KEYS", System.Windows.Forms.Keys.NumPad8);
            RemoveBribeKey         = settings.GetValueKey("RemoveBribeKey", "KEYS", System.Windows.Forms.Keys.NumPad2);
            ResetBribeKey          = settings.GetValueKey("ResetBribeKey", "KEYS", System.Windows.Forms.Keys.Delete);
            // Keys.Next is the same enum value as Keys.PageDown in System.Windows.Forms.
            ModToggleModifierKey   = settings.GetValueKey("ModToggleModifierKey", "KEYS", System.Windows.Forms.Keys.Next);

            // Other setting checks
            BumpingPeopleAlertsCops = BumpingCivilianAlert > 0 || BumpingCopAlert > 0;
            // True if any of the nine listed driving values is positive. With defaults such as
            // Driving_RanLight at 50, it is true. Driving_SpeedLimit, Driving_SpeedLimitOffRoad,
            // Driving_FullAlertWanted and Driving_EmergencyVehicle are not part of the check.
            RecklessDrivingAlertsCops = Driving_RanLight > 0 || Driving_Speeding > 0 || Driving_SpeedingOffRoad > 0 || Driving_WrongWay > 0
                || Driving_HitPerson > 0 || Driving_HitCar > 0 || Driving_HitWall > 0 || Driving_HitObject > 0 || Driving_HeavyCarDamage > 0;
            // With default weapon alerts from 5 to 30, this comes out true. It becomes false only
            // when all six are zero or negative.
            EquippedWeaponAlertsCops = LargeGunAlert > 0 || MediumGunAlert > 0 || SmallGunAlert > 0 || ExplosiveAlert > 0 || KnifeAlert > 0 || OtherMeleeAlert > 0;
            // With the default of 0 for all six inventory alerts, this is false. Raising any one
            // of them above zero turns it on.
            InventoryWeaponsAlertCops = InventoryLargeGunAlert > 0 || InventoryMediumGunAlert > 0 || InventorySmallGunAlert > 0 || InventoryExplosiveAlert > 0 || InventoryKnifeAlert > 0 || InventoryOtherMeleeAlert > 0;
		}
    }
}
