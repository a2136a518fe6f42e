/*
 * Runs the race game's lifecycle from one scene object. Start loads the saved selected car,
 * controls, cash, car unlocks and track progress. StartRace or StartFreedrive then purge and load
 * a track, spawn the cars and start them. Each frame, Update re-ranks the cars in activeCars by
 * lap progress and aims the chase-camera target point. SetRaceFinished pays out the cash, builds
 * the race-over panels and saves, and CleanupRace removes the cars and the track. The player-car
 * references set at spawn are shared with Update, and progress is kept in PlayerPrefs under the
 * keys CASH, CAR_UNLOCK, TRACKDATA, SELECTED_CAR, Y-AXIS and IN_AIR_CONTROL.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Boo.Lang.Runtime;
using UnityEngine;
using UnityScript.Lang;

[Serializable]
public class GameManager : MonoBehaviour
{
    /// <summary>
    /// Cached by GetInstance on first lookup and cleared again in OnApplicationQuit.
    /// </summary>
    [NonSerialized]
    private static GameManager instance = null;

    /// <summary>
    /// Serves both as the record separator of the TRACKDATA save string and as the line break in
    /// the race-over panels. LoadPlayerProgress splits on its first character, so it has to stay a
    /// single character that no saved value contains.
    /// </summary>
    private string NL = "\n";

    public RaceStatus raceStatus = RaceStatus.MENU;
    public RaceMode raceMode = RaceMode.CUP;
    public GameObject[] carPrefabs;
    public Material[] carMaterials;
    public Material[] carMaterialsModified;
    /// <summary>
    /// One entry per car prefab, where 1 means unlocked and 0 means locked. It is persisted as a
    /// comma-joined string by SaveCarUnlockStatus.
    /// </summary>
    public int[] carUnlockStatus;
    public GameObject playerCar;
    public Car playerCarScript;
    public Transform playerCarTransform;
    public Rigidbody playerCarRigidbody;
    /// <summary>
    /// In cup mode Update keeps this list ordered by race position, so slot 0 holds the leader. The
    /// ranking markers and CheckAllAICarsFinished read it in that order.
    /// </summary>
    public UnityScript.Lang.Array activeCars;
    public GameObject dustEmitterPrefab;
    public GUIText debugGui;
    public bool DEBUG_START = false;
    public int lapsToDrive = 1;
    /// <summary>
    /// Counts frames since the last re-ranking. It is only reset to zero when a sort actually ran,
    /// which needs more than three cars.
    /// </summary>
    private int refreshCounter;
    /// <summary>
    /// The player's slot in the start grid, as an index into the spawn loop of SetupRace. A value
    /// of totalCars or more spawns no player car.
    /// </summary>
    public int playerCarPosition;
    public int totalCars = 10;
    public int selectedCar;
    public TrackDatabase trackDatabase;
    public int playerCash;
    public HUDInAirControlsManager keyboardInAirControls;
    public bool inAirControlControlAllowed = true;
    public bool inAirControlHelpAllowed = true;
    /// <summary>
    /// Each carData vector holds the lowest value across all car prefabs in x and the highest in y.
    /// AverageCarData fills them.
    /// </summary>
    public Vector2 carDataAcceleration;
    public Vector2 carDataSteeringAngle;
    public Vector2 carDataHighspeed;
    public Vector2 carDataTorque;
    public Vector2 carDataWeight;
    public Vector2 carDataShocks;
    public GameObject musicManagerPrefab;
    public GameObject cameraTargetPoint;
    private Transform cameraTargetPointTransform;
    public Vector3 cameraTargetOffset;
    public Vector3 cameraTargetDirection;
    /// <summary>
    /// Keeps the last camera direction that pointed within 90 degrees of the car's forward axis, so
    /// a backward-pointing velocity does not overwrite it.
    /// </summary>
    public Vector3 cameraTargetDirectionPreviousAndGood;
    /// <summary>
    /// Added to the look-ahead point so that pos2 - pos1 in Update is never the zero vector. This
    /// holds even when the normalized direction comes out as zero, for example when the car stands
    /// still before the start.
    /// </summary>
    private Vector3 nonNullVector3 = new Vector3(0.001f, 0.001f, 0.001f);
    public bool mainLevelLoaded;
    public bool carTexturesLoaded;
    public GameObject[] rankingNumbers;
    public int inAirYAxis = 1;
    public SmoothFollow smoothFollow;
    public Gui guiSystem;
    public GameObject industryLevelRootGO;
    /// <summary>
    /// Scratch fields reused by Update on every frame, so the per-frame loops need no locals.
    /// </summary>
    private Car c;
    private GameObject goI;
    private int carsLength;
    private Car carI;
    private Car carJ;
    private Car cs1;
    private Car cs2;
    private bool ownWWWAllowed;
    public bool callW3IAllowed;
    public bool useSpecialFX = false;
    /// <summary>
    /// Maps a platform name to the app id that is handed to the ad session in Awake.
    /// </summary>
    private Dictionary<string, string> APP_IDS = new Dictionary<string, string>();
    private RevMob revmob;

    public void MoreGames()
    {
        Debug.Log("MoreGames...");
        ownWWWAllowed = true;
        FlurryHelper.LogStringParameter("Monetarization", "Chartboost", "MoreGames tapped");
        ChartBoostAndroid.showMoreApps();
    }

    public void MoreOffers()
    {
        Debug.Log("MoreOffers...");
        FlurryHelper.LogStringParameter("Monetarization", "MoreOffers", "MoreOffers tapped");
    }

    public void OnEnable()
    {
    }

    public void ShowRevMob()
    {
        revmob.ShowFullscreen();
    }

    /// <summary>
    /// Starts the analytics session and the fullscreen-ad session before any Start runs. ShowRevMob
    /// relies on the revmob object created here.
    /// </summary>
    public void Awake()
    {
        FlurryAndroid.onStartSession("YOUR_FLURRY_API_KEY");
        APP_IDS["Android"] = "YOUR_REVMOB_APP_ID";
        Debug.Log("RevMob Starting Session");
        revmob = RevMob.Start(APP_IDS, "GameObject");
    }

    /// <summary>
    /// Ends the analytics session and drops the cached singleton, so a later GetInstance call
    /// searches the scene again.
    /// </summary>
    public void OnApplicationQuit()
    {
        Debug.Log("######## OnApplicationQuit");
        FlurryAndroid.onEndSession();
        instance = null;
    }

    public bool UseSpecialFX()
    {
        return useSpecialFX;
    }

    /// <summary>
    /// The order of these steps matters. activeCars and carUnlockStatus are allocated before
    /// anything that reads them, and the unlock defaults are written before LoadCarUnlockStatus
    /// overlays the saved string. AverageCarData runs last, after each prefab has been given its
    /// index.
    /// </summary>
    public IEnumerator Start()
    {
        // On single-core devices the special effects stay off, and both the skidmark component and
        // its renderer are switched off.
        if (SystemInfo.processorCount > 1)
        {
            useSpecialFX = true;
        }
        else
        {
            useSpecialFX = false;
            Skidmarks sm = (Skidmarks)FindObjectOfType(typeof(Skidmarks));
            sm.enabled = false;
            sm.gameObject.renderer.enabled = false;
        }
        // Both flags are set directly here. As a result, GetCarHighresMaterial returns entries
        // from carMaterialsModified without StreamCarTextures having run.
        mainLevelLoaded = true;
        carTexturesLoaded = true;
        for (int i = 0; i < rankingNumbers.Length; i++)
        {
            // Ranking markers are parked far below the track at y -500 until a race shows them.
            rankingNumbers[i].transform.position = new Vector3(0, -500, 0);
        }
        for (int i = 0; i < carPrefabs.Length; i++)
        {
            // Stamps each prefab's Car with its position in carPrefabs, so spawned clones carry
            // their prefab index.
            Car c = (Car)carPrefabs[i].GetComponent(typeof(Car));
            c.myCarPrefabIndex = i;
        }
        cameraTargetPointTransform = cameraTargetPoint.transform;
        GameObject smGo = GameObject.Find("_SoundManager");
        GameObject musicManager = GameObject.Find("_MusicManager");
        if (null == musicManager)
        {
            musicManager = (GameObject)Instantiate(musicManagerPrefab, Vector3.zero, Quaternion.identity);
        }
        // The music and sound manager objects are parented to the main camera at local origin, so
        // they move with the listener. A music manager is created from the prefab only if none
        // exists in the scene.
        musicManager.transform.parent = Camera.main.transform;
        smGo.transform.parent = Camera.main.transform;
        musicManager.transform.localPosition = (smGo.transform.localPosition = Vector3.zero);
        activeCars = new UnityScript.Lang.Array();
        selectedCar = PlayerPrefs.GetInt("SELECTED_CAR", 0);
        UpdatePlayerInAirControlSettings();
        UpdatePlayerCarInAirYAxis();
        LoadPlayerCash();
        carUnlockStatus = new int[carPrefabs.Length];
        // Car 0 is always unlocked by default, and every other car starts locked until the saved
        // string is read.
        carUnlockStatus[0] = 1;
        for (int i = 1; i < carUnlockStatus.Length; i++)
        {
            carUnlockStatus[i] = 0;
        }
        LoadCarUnlockStatus();
        LoadPlayerProgress();
        AverageCarData();
        StartCoroutine("StartAdNetworks");
        yield return new WaitForSeconds(2f);
    }

    public void StartAdNetworks()
    {
        ChartBoostAndroid.init("YOUR_CHARTBOOST_APP_ID", "YOUR_CHARTBOOST_APP_SIGNATURE");
        ChartBoostAndroid.cacheInterstitial(null);
        ChartBoostAndroid.cacheMoreApps();
    }

    /// <summary>
    /// Waits a quarter second and then moves the children named "Combined mesh" under
    /// industryLevelRootGO whose material name starts with ground_1 onto layer 11. Each null check
    /// guards a missing renderer or material.
    /// </summary>
    public IEnumerator FixCombinedMeshes()
    {
        yield return new WaitForSeconds(0.25f);
        foreach (Transform child in industryLevelRootGO.transform)
        {
            if (child.gameObject.name == "Combined mesh")
            {
                GameObject subGO = child.gameObject;
                if (null != subGO.renderer && null != subGO.renderer.material && subGO.renderer.material.name.StartsWith("ground_1"))
                {
                    subGO.layer = 11;
                }
            }
        }
    }

    public void Update()
    {
        // Re-ranking runs only in cup mode, on the ninth frame after the last sort, and only once
        // there are more than three cars.
        refreshCounter++;
        if (raceMode == RaceMode.CUP && refreshCounter > 8 && null != activeCars)
        {
            if (activeCars.length > 3)
            {
                carsLength = activeCars.length;
                // Exchange sort in descending order of lapPointsCompare: each later slot j is
                // compared against slot i and swapped in when it is ahead. A car that has finished
                // the race is never swapped out of its slot, so finishing order stays frozen. For
                // example, points [5, 9, 7] become [9, 5, 7] at i=0 and then [9, 7, 5] at i=1.
                for (int i = 0; i < carsLength; i++)
                {
                    for (int j = i + 1; j < carsLength; j++)
                    {
                        carI = ((Car)activeCars[i]);
                        carJ = ((Car)activeCars[j]);
                        if (null != carI && null != carJ && !carI.raceFinished && carI.lapPointsCompare < carJ.lapPointsCompare)
                        {
                            cs1 = (Car)activeCars[i];
                            cs2 = (Car)activeCars[j];
                            activeCars[i] = cs2;
                            activeCars[j] = cs1;
                        }
                    }
                    // The car now in slot i takes rank i + 1.
                    ((Car)activeCars[i]).ranking = i + 1;
                }
                refreshCounter = 0;
            }
        }
        if (Input.GetButtonDown("Screenshot"))
        {
            Screenshot.TakeScreenshot();
        }
        if (playerCarScript != null)
        {
            // Aims the camera along the car's velocity, biased by three units of its forward axis.
            // For example, a car moving backward at 2 units along its own axis gives +1 forward,
            // so the camera still looks ahead.
            Vector3 directionForceVelocity = playerCarTransform.TransformDirection(Vector3.forward) * 3;
            cameraTargetDirection = Vector3.Normalize(playerCarRigidbody.velocity + directionForceVelocity);
            // Before the race starts the velocity is ignored, so the camera looks straight along
            // the car.
            if (!playerCarScript.raceStarted)
            {
                cameraTargetDirection = playerCarTransform.TransformDirection(Vector3.forward);
            }
            Vector3 carDirection = playerCarTransform.TransformDirection(Vector3.forward);
            if (Vector3.Dot(carDirection, cameraTargetDirection) > 0)
            {
                cameraTargetDirectionPreviousAndGood = cameraTargetDirection;
            }
            // The target point sits at the car plus the per-category height offset. Its rotation
            // looks four units ahead along cameraTargetDirection, and SmoothFollow trails that
            // point.
            cameraTargetPointTransform.position = playerCarTransform.position + cameraTargetOffset;
            Vector3 pos1 = playerCarTransform.position;
            Vector3 pos2 = playerCarTransform.position + nonNullVector3 + cameraTargetDirection * 4;
            Quaternion wishRot = Quaternion.LookRotation(pos2 - pos1);
            cameraTargetPointTransform.rotation = Quaternion.Lerp(cameraTargetPointTransform.rotation, wishRot, Time.time * 38f);
            if (raceMode == RaceMode.CUP && totalCars > 3)
            {
                // Only the top three slots of activeCars get a floating rank number. Each marker
                // is placed 1.5 units above its car, and the player's own marker is hidden at y
                // -300. This step expects activeCars to hold at least three entries whenever
                // totalCars is above three.
                int numRankTex = 3;
                for (int i = 0; i < numRankTex; i++)
                {
                    if (null != activeCars[i])
                    {
                        c = (Car)activeCars[i];
                        goI = rankingNumbers[i];
                        if (c.GetManualInput())
                        {
                            goI.transform.position = new Vector3(0, -300, 0);
                        }
                        else
                        {
                            goI.transform.position = new Vector3(0, 1.5f, 0) + c.transform.position;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Scans every car for an AI car, one without manual input, that is still racing. When none is
    /// left, the player's airtime is blocked and not calculated for the next second.
    /// </summary>
    public void CheckAllAICarsFinished()
    {
        bool allAIFinished = true;
        int numActiveCars = activeCars.length;
        Car curCar = null;
        for (int i = 0; i < numActiveCars; i++)
        {
            curCar = (Car)activeCars[i];
            if (!curCar.GetManualInput() && !curCar.raceFinished)
            {
                allAIFinished = false;
            }
        }
        if (allAIFinished)
        {
            playerCarScript.airtimeBlocked = true;
            playerCarScript.airtimeNoCalculationTime = Time.time + 1f;
        }
    }

    /// <summary>
    /// Finishes the race for the player: it awards cash by rank, marks the track won, checks the
    /// bonus unlock, saves, and builds the race-over panels. After a 0.2 second pause it fades in
    /// the race-over screen and fades out the in-race HUD. The headline, panels and payout use
    /// playerCarScript.ranking as Update last set it.
    /// </summary>
    public IEnumerator SetRaceFinished()
    {
        raceStatus = RaceStatus.FINISHED;
        for (int i = 0; i < rankingNumbers.Length; i++)
        {
            LookAtCamera lac = (LookAtCamera)rankingNumbers[i].GetComponent(typeof(LookAtCamera));
            lac.TurnOff();
        }
        // The unlock message is cleared first, so only a newly won track shows text.
        HUDRaceOverManager.GetInstance().SetUnlockStatus(string.Empty);
        playerCarScript.raceFinished = true;
        keyboardInAirControls.enabled = false;
        HUDInAirControlsManager.GetInstance().TurnOff();
        guiSystem.raceOverScreenTimeout = Time.time + 2f;
        if (playerCarScript.ranking <= trackDatabase.cupRaces[guiSystem.GetSelectedCup()].minWinRank)
        {
            // The rank bonus pays 8000 for each place at or above the cup's minWinRank. With
            // minWinRank 3, first place gets 3 × 8000 = 24000, second gets 16000 and third gets
            // 8000. A rank worse than minWinRank gets nothing.
            int winningRank = trackDatabase.cupRaces[guiSystem.GetSelectedCup()].minWinRank + 1 - playerCarScript.ranking;
            int rankBonus = winningRank * 8000;
            HUDCashManager.GetInstance().SetRankCash(rankBonus);
            if (!(trackDatabase.cupRaces[guiSystem.GetSelectedCup()].cupTracks[guiSystem.GetSelectedRace()].won))
            {
                // The message is chosen before won is set to true, so it appears only the first
                // time the track is beaten. Cup 4, race 4 gets the bus-unlock text instead.
                if (4 == guiSystem.GetSelectedCup() && 4 == guiSystem.GetSelectedRace())
                {
                    HUDRaceOverManager.GetInstance().SetUnlockStatus("All Tracks unlocked - Bonus Cars unlocked: 2 Busses");
                }
                else
                {
                    HUDRaceOverManager.GetInstance().SetUnlockStatus("You have beaten this track!");
                }
            }
            trackDatabase.cupRaces[guiSystem.GetSelectedCup()].cupTracks[guiSystem.GetSelectedRace()].won = true;
            SoundManager.GetInstance().PlaySound(14);
            SavePlayerProgress();
        }
        else
        {
            SoundManager.GetInstance().PlaySound(6);
        }
        // The bonus unlock checks that all five tracks of cup index 3 are both unlocked and won.
        // Cars 25 and 26 are then unlocked once, guarded by slot 25 still being 0, and saved.
        bool allTracksDone = true;
        for (int i = 0; i < 5; i++)
        {
            if (!trackDatabase.cupRaces[3].cupTracks[i].unlocked || !trackDatabase.cupRaces[3].cupTracks[i].won)
            {
                allTracksDone = false;
            }
        }
        if (allTracksDone && GameManager.GetInstance().carUnlockStatus[25] == 0)
        {
            GameManager.GetInstance().carUnlockStatus[25] = 1;
            GameManager.GetInstance().carUnlockStatus[26] = 1;
            GameManager.GetInstance().SaveCarUnlockStatus();
            StartCoroutine(SoundManager.GetInstance().PlayDelayedSound(11, 0.9f));
        }
        // All cash kinds gathered in HUDCashManager are added to the player's balance and
        // persisted straight away.
        int totalWinnings = HUDCashManager.GetInstance().GetTotalCash();
        playerCash += totalWinnings;
        SavePlayerCash();
        guiSystem.SetMenuState(MenuState.RACE_OVER);
        string cupName = "Race Over - Place " + GameManager.GetInstance().playerCarScript.ranking;
        if (1 == playerCarScript.ranking)
        {
            cupName = "Race Over - You Won!";
        }
        string leftPanel = string.Empty;
        string rightPanel = string.Empty;
        if (HUDCashManager.GetInstance().GetRankCash() > 0)
        {
            string cashDescription = string.Empty;
            // Only places 1 to 3 get a medal word. Any other paid place leaves the description
            // empty.
            switch (playerCarScript.ranking)
            {
            case 1:
                cashDescription = "Gold";
                break;
            case 2:
                cashDescription = "Silver";
                break;
            case 3:
                cashDescription = "Bronze";
                break;
            }
            leftPanel += cashDescription + " cash for place " + playerCarScript.ranking + ":" + NL;
            rightPanel += Globals.FormatPrice(HUDCashManager.GetInstance().GetRankCash()) + NL;
        }
        else
        {
            // Shows the unpaid rank range. For example, minWinRank 3 with totalCars 10 gives "No
            // cash for rank 4-10:".
            leftPanel += "No cash for rank " + (trackDatabase.cupRaces[guiSystem.GetSelectedCup()].minWinRank + 1) + "-" + totalCars + ":" + NL;
            rightPanel += Globals.FormatPrice(0) + NL;
        }
        // leftPanel and rightPanel are built line by line in step, so each label on the left lines
        // up with its amount on the right.
        leftPanel += "Crash cash:" + NL;
        rightPanel += Globals.FormatPrice(HUDCashManager.GetInstance().GetCrashCash()) + NL;
        leftPanel += HUDCashManager.GetInstance().GetBestLaps() + "x best lap time:" + NL;
        rightPanel += Globals.FormatPrice(HUDCashManager.GetInstance().GetBestLapCash()) + NL;
        leftPanel += HUDCashManager.GetInstance().GetAirtime() + " sec. airtime:" + NL;
        rightPanel += Globals.FormatPrice(HUDCashManager.GetInstance().GetAirtimeCash()) + NL;
        leftPanel += NL + "Total cash won:" + NL;
        rightPanel += NL + Globals.FormatPrice(HUDCashManager.GetInstance().GetTotalCash()) + NL;
        HUDRaceOverManager.GetInstance().SetHeadline(cupName);
        HUDRaceOverManager.GetInstance().SetLeftText(leftPanel);
        HUDRaceOverManager.GetInstance().SetRightText(rightPanel);
        yield return new WaitForSeconds(0.2f);
        StartCoroutine(HUDRaceOverManager.GetInstance().FadeIn());
        StartCoroutine(HUDRaceOverFlagManager.GetInstance().FadeIn());
        CameraManager.GetInstance().ArrowFadeOut();
        InputManager.GetInstance().FadeOut();
        HUDCashManager.GetInstance().FadeOut();
    }

    /// <summary>
    /// Returns to the menu. It destroys the cars, turns off in-air help and the ranking markers,
    /// saves progress, purges the track, resets the camera and then shows a fullscreen ad.
    /// activeCars is not cleared here, and the next race start clears it.
    /// </summary>
    public void CleanupRace()
    {
        raceStatus = RaceStatus.MENU;
        RemoveAllCars();
        HUDInAirControlsManager.GetInstance().TurnOff();
        SavePlayerProgress();
        TrackManager.GetInstance().PurgeTrack();
        for (int i = 0; i < rankingNumbers.Length; i++)
        {
            LookAtCamera lac = (LookAtCamera)rankingNumbers[i].GetComponent(typeof(LookAtCamera));
            lac.TurnOff();
        }
        smoothFollow.ResetCam();
        ShowRevMob();
    }

    /// <summary>
    /// Starts an engine-sound fade-out for each car still in activeCars and parks the ranking
    /// markers, before the cars are destroyed.
    /// </summary>
    public void PrepareRemoveCars()
    {
        Car curCar = null;
        for (int i = 0; i < activeCars.length; i++)
        {
            curCar = (Car)activeCars[i];
            StartCoroutine(curCar.FadeOutEngineSound());
        }
        for (int i = 0; i < rankingNumbers.Length; i++)
        {
            rankingNumbers[i].transform.position = new Vector3(0, -500, 0);
        }
    }

    /// <summary>
    /// Finds cars by the "Car" tag rather than through activeCars, so any tagged car in the scene
    /// is removed.
    /// </summary>
    public void RemoveAllCars()
    {
        GameObject[] cars = GameObject.FindGameObjectsWithTag("Car");
        foreach (GameObject curCarGO in cars)
        {
            UnityEngine.Object.Destroy(curCarGO);
        }
    }

    /// <summary>
    /// Sets up free driving with the player's saved car alone at the Respawn object. Each yield
    /// leaves a frame between purging the track, loading it, spawning the car and enabling input.
    /// Unlike a cup race, the handbrake is released at once, and the checkpoint arrow is parked at
    /// y -300 and the blink plane unset.
    /// </summary>
    public IEnumerator StartFreedrive()
    {
        raceMode = RaceMode.FREEDRIVE;
        for (int i = 0; i < rankingNumbers.Length; i++)
        {
            rankingNumbers[i].transform.position = new Vector3(0, -500, 0);
        }
        TrackManager.GetInstance().PurgeTrack();
        yield return null;
        TrackManager.GetInstance().LoadFreedriveTrack();
        yield return null;
        HUDRankingManager.GetInstance().FadeIn();
        HUDCashManager.GetInstance().FadeIn();
        activeCars.Clear();
        GameObject startPositionGO = GameObject.FindWithTag("Respawn");
        // The car index comes straight from the saved SELECTED_CAR pref, not from the selectedCar
        // field.
        GameObject playerGO = (GameObject)Instantiate(carPrefabs[PlayerPrefs.GetInt("SELECTED_CAR", 0)], startPositionGO.transform.position, startPositionGO.transform.rotation);
        Car playerCarScriptObject = (Car)playerGO.GetComponent(typeof(Car));
        playerCarScriptObject.inAirYAxis = inAirYAxis;
        activeCars.Add(playerCarScriptObject);
        playerGO.name = "Player";
        StartCoroutine(playerCarScriptObject.DelayedEnableResetCar());
        smoothFollow.height = GetCameraCarHeight(playerCarScriptObject.carCategory);
        smoothFollow.distance = GetCameraCarDistance(playerCarScriptObject.carCategory);
        cameraTargetOffset = new Vector3(0, GetCameraCarFocusPointHeight(playerCarScriptObject.carCategory), 0);
        smoothFollow.target = cameraTargetPoint.transform;
        playerCarScriptObject.Handbrake(false);
        playerCarScript = playerCarScriptObject;
        playerCarTransform = playerGO.transform;
        playerCarRigidbody = playerGO.rigidbody;
        playerCar = playerGO;
        CameraManager.GetInstance().carTargetScript = playerCarScriptObject;
        CheckpointArrow.GetInstance().SetPosition(new Vector3(0, -300, 0), Quaternion.identity);
        CheckpointBlinkPlane.GetInstance().UnsetCar();
        yield return null;
        playerCarScript.SetManualInput(true);
        playerCarScriptObject.EnablePlayerCar();
        playerCarScriptObject.raceStarted = true;
        yield return null;
        raceStatus = RaceStatus.STARTED;
        InputManager.GetInstance().FadeIn();
        // In-air control help is enabled five seconds after the start, and only when it is
        // allowed.
        yield return new WaitForSeconds(5);
        if (inAirControlHelpAllowed)
        {
            keyboardInAirControls.enabled = true;
        }
    }

    /// <summary>
    /// Builds the cup start grid of totalCars cars around the Respawn object and registers each car
    /// in activeCars in grid order. The player's car is placed at slot playerCarPosition, and every
    /// other slot gets a random AI car with the cup's speed modifier. All cars start with the
    /// handbrake on.
    /// </summary>
    public void SetupRace()
    {
        activeCars.Clear();
        int curZPos = 0;
        int count = 0;
        float zOffset = 5;
        float xOffset = 2;
        float aiSpeedModifierOffset = TrackManager.GetInstance().GetAISpeedModifier(guiSystem.GetSelectedCup());
        GameObject startPositionGO = GameObject.FindWithTag("Respawn");
        float zwischenOffset = -0.5f;
        for (int i = 0; i < totalCars; i++)
        {
            // Even slots go left (x -2) and odd slots go right (x +2). zwischenOffset flips sign
            // on every car, which staggers each pair by ±0.5. Traced: slot 0 is at (-2, 2, 0.5),
            // slot 1 at (2, 2, -0.5), slot 2 at (-2, 2, -4.5) and slot 3 at (2, 2, -5.5), all in
            // the start object's local space.
            float xOffsetLocal = xOffset;
            if (i % 2 == 0)
            {
                xOffsetLocal *= -1;
            }
            zwischenOffset *= -1;
            Vector3 thisPos = startPositionGO.transform.TransformPoint(new Vector3(xOffsetLocal, 2, curZPos + zwischenOffset));
            // Random.Range with int arguments excludes the upper bound, so AI cars come only from
            // prefabs 0 to 24. The unlockable cars at 25 and 26 only appear when the player picks
            // them.
            int randomCarIndex = UnityEngine.Random.Range(0, 25);
            if (i == playerCarPosition)
            {
                randomCarIndex = selectedCar;
            }
            GameObject go = (GameObject)Instantiate(carPrefabs[randomCarIndex], thisPos, startPositionGO.transform.rotation);
            go.transform.position = thisPos;
            Car scriptObject = (Car)go.GetComponent(typeof(Car));
            activeCars.Add(scriptObject);
            if (i == playerCarPosition)
            {
                go.name = "Player";
                smoothFollow.height = GetCameraCarHeight(scriptObject.carCategory);
                smoothFollow.distance = GetCameraCarDistance(scriptObject.carCategory);
                cameraTargetOffset = new Vector3(0, GetCameraCarFocusPointHeight(scriptObject.carCategory), 0);
                smoothFollow.target = cameraTargetPoint.transform;
                scriptObject.Handbrake(true);
                scriptObject.inAirYAxis = inAirYAxis;
                playerCarScript = scriptObject;
                playerCarTransform = go.transform;
                playerCarRigidbody = go.rigidbody;
                playerCar = go;
                playerCarScript.playerName = "Player";
                CameraManager.GetInstance().carTargetScript = scriptObject;
            }
            else
            {
                go.name = "AI Player " + i;
                scriptObject.SetAICar();
                scriptObject.Handbrake(true);
                scriptObject.aiSpeedModifier = aiSpeedModifierOffset;
            }
            // When playerCarPosition is outside the grid, the camera follows the most recently
            // spawned car, which ends up as the last one.
            if (playerCarPosition >= totalCars)
            {
                smoothFollow.target = go.transform;
            }
            count++;
            // count pairs up the cars. After every second car, curZPos moves one row back by
            // zOffset.
            if (count > 1)
            {
                count = 0;
                curZPos = (int)(curZPos - zOffset);
            }
        }
        // The checkpoint arrow starts on the track's start waypoint.
        GameObject startWaypoint = WaypointManager.instance.GetStartWaypoint();
        CheckpointArrow.GetInstance().SetPosition(startWaypoint.transform.position, startWaypoint.transform.rotation);
    }

    /// <summary>
    /// Runs a full cup race start. It purges and loads the selected track over two frames, fades in
    /// the race HUD, builds the grid, and hands the player car manual input. It then locks each
    /// car's rigidbody for the countdown and releases all cars together when the countdown ends.
    /// </summary>
    public IEnumerator StartRace()
    {
        raceMode = RaceMode.CUP;
        for (int i = 0; i < rankingNumbers.Length; i++)
        {
            rankingNumbers[i].transform.position = new Vector3(0, -500, 0);
            LookAtCamera lac = (LookAtCamera)rankingNumbers[i].GetComponent(typeof(LookAtCamera));
            lac.TurnOff();
        }
        int cupIndex = guiSystem.GetSelectedCup();
        int raceIndex = guiSystem.GetSelectedRace();
        TrackManager.GetInstance().PurgeTrack();
        yield return null;
        TrackManager.GetInstance().LoadTrack(cupIndex, raceIndex);
        yield return null;
        HUDRankingManager.GetInstance().FadeIn();
        HUDLapsManager.GetInstance().FadeIn();
        HUDLaptimeManager.GetInstance().FadeIn();
        HUDCashManager.GetInstance().FadeIn();
        CameraManager.GetInstance().ArrowFadeIn();
        InputManager.GetInstance().FadeIn();
        SetupRace();
        yield return null;
        playerCarScript.SetManualInput(true);
        // The car list is collected once by tag here and reused after the countdown to start each
        // car, so it must be gathered after SetupRace has spawned them.
        GameObject[] cars = GameObject.FindGameObjectsWithTag("Car");
        foreach (GameObject go in cars)
        {
            Car script = (Car)go.GetComponent(typeof(Car));
            script.SetupStartWaypoint();
            if (!DEBUG_START)
            {
                StartCoroutine(script.LockRigidbody());
            }
        }
        // After a three-second pause, the countdown plays sounds 0 to 3 and shows the digits 3, 2,
        // 1, 0 at one-second intervals. DEBUG_START skips both the rigidbody lock and the
        // countdown.
        if (!DEBUG_START)
        {
            raceStatus = RaceStatus.COUNTDOWN;
            yield return new WaitForSeconds(3f);
            SoundManager.GetInstance().PlaySound(0);
            StartCoroutine(HUDCountdownManager.GetInstance().Countdown(3));
            yield return new WaitForSeconds(1f);
            SoundManager.GetInstance().PlaySound(1);
            StartCoroutine(HUDCountdownManager.GetInstance().Countdown(2));
            yield return new WaitForSeconds(1f);
            SoundManager.GetInstance().PlaySound(2);
            StartCoroutine(HUDCountdownManager.GetInstance().Countdown(1));
            yield return new WaitForSeconds(1f);
            SoundManager.GetInstance().PlaySound(3);
            StartCoroutine(HUDCountdownManager.GetInstance().Countdown(0));
        }
        else
        {
            selectedCar = PlayerPrefs.GetInt("SELECTED_CAR", 0);
        }
        yield return null;
        for (int i = 0; i < rankingNumbers.Length; i++)
        {
            LookAtCamera lac = (LookAtCamera)rankingNumbers[i].GetComponent(typeof(LookAtCamera));
            StartCoroutine(lac.FadeIn(10));
        }
        foreach (GameObject go in cars)
        {
            Car script = (Car)go.GetComponent(typeof(Car));
            script.StartRace();
            script.Handbrake(false);
            // Only the car stored as playerCar gets EnablePlayerCar. The AI cars just start racing
            // and release the handbrake.
            if (go == playerCar)
            {
                script.EnablePlayerCar();
            }
        }
        // The race counts as started here, and in-air help turns on one second later if it is
        // allowed.
        raceStatus = RaceStatus.STARTED;
        yield return new WaitForSeconds(1f);
        if (inAirControlHelpAllowed)
        {
            keyboardInAirControls.enabled = true;
        }
    }

    /// <summary>
    /// Chase-camera height per car category: monster trucks 1, heavy trucks 1.7, rat buggies 1.2
    /// and buses 1.8. Any other category logs an error and falls back to 1.
    /// </summary>
    public float GetCameraCarHeight(CarCategory carCategory)
    {
        float height = 1f;
        if (carCategory == CarCategory.Monster_Trucks)
        {
            height = 1f;
        }
        else
        {
            if (carCategory == CarCategory.Heavy_Trucks)
            {
                height = 1.7f;
            }
            else
            {
                if (carCategory == CarCategory.Rat_Buggies)
                {
                    height = 1.2f;
                }
                else
                {
                    if (carCategory == CarCategory.Busses)
                    {
                        height = 1.8f;
                    }
                    else
                    {
                        Debug.LogError("WARNING: Chase cam height unknown!");
                    }
                }
            }
        }
        return height;
    }

    /// <summary>
    /// The focus-point height is 0.3 for all four known categories. An unknown category logs an
    /// error and keeps 1.
    /// </summary>
    public float GetCameraCarFocusPointHeight(CarCategory carCategory)
    {
        float height = 1f;
        if (carCategory == CarCategory.Monster_Trucks)
        {
            height = 0.3f;
        }
        else
        {
            if (carCategory == CarCategory.Heavy_Trucks)
            {
                height = 0.3f;
            }
            else
            {
                if (carCategory == CarCategory.Rat_Buggies)
                {
                    height = 0.3f;
                }
                else
                {
                    if (carCategory == CarCategory.Busses)
                    {
                        height = 0.3f;
                    }
                    else
                    {
                        Debug.LogError("WARNING: Chase cam height unknown!");
                    }
                }
            }
        }
        return height;
    }

    /// <summary>
    /// The chase distance is 4 for every known category. An unknown category logs an error and
    /// returns 1.
    /// </summary>
    public float GetCameraCarDistance(CarCategory carCategory)
    {
        float distance = 1f;
        if (carCategory == CarCategory.Monster_Trucks)
        {
            distance = 4f;
        }
        else
        {
            if (carCategory == CarCategory.Heavy_Trucks)
            {
                distance = 4f;
            }
            else
            {
                if (carCategory == CarCategory.Rat_Buggies)
                {
                    distance = 4f;
                }
                else
                {
                    if (carCategory == CarCategory.Busses)
                    {
                        distance = 4f;
                    }
                    else
                    {
                        Debug.LogError("WARNING: Chase cam distance unknown!");
                    }
                }
            }
        }
        return distance;
    }

    public int GetTotalCarsInRace()
    {
        return totalCars;
    }

    /// <summary>
    /// Spawns a display-only car at the origin with its Car script disabled, its audio muted and
    /// its rigidbody kinematic. An index past the end of carPrefabs falls back to car 0.
    /// </summary>
    public GameObject SpawnDemoCar(int index)
    {
        if (index >= carPrefabs.Length)
        {
            index = 0;
        }
        GameObject go = (GameObject)Instantiate(carPrefabs[index], new Vector3(0, 0, 0), Quaternion.identity);
        Car scriptObject = (Car)go.GetComponent(typeof(Car));
        scriptObject.enabled = false;
        scriptObject.gameObject.audio.volume = 0;
        go.rigidbody.isKinematic = true;
        return go;
    }

    public void SaveCurrentlySelectedCar()
    {
        PlayerPrefs.SetInt("SELECTED_CAR", selectedCar);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Changes the cash and persists it at once, then plays sound 13 after 0.2 seconds. BuyItem
    /// works the same way but subtracts, with no check against the current balance.
    /// </summary>
    public IEnumerator AddCash(int amount)
    {
        playerCash += amount;
        SavePlayerCash();
        PlayerPrefs.Save();
        yield return new WaitForSeconds(0.2f);
        SoundManager.GetInstance().PlaySound(13);
    }

    public IEnumerator BuyItem(int amount)
    {
        playerCash -= amount;
        SavePlayerCash();
        PlayerPrefs.Save();
        yield return new WaitForSeconds(0.2f);
        SoundManager.GetInstance().PlaySound(13);
    }

    public void ResetPlayerCash()
    {
        playerCash = 0;
        PlayerPrefs.SetInt("CASH", 0);
        PlayerPrefs.Save();
        LoadPlayerCash();
    }

    public void SavePlayerCash()
    {
        PlayerPrefs.SetInt("CASH", playerCash);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// A missing CASH pref reads as 0.
    /// </summary>
    public void LoadPlayerCash()
    {
        playerCash = PlayerPrefs.GetInt("CASH", 0);
    }

    /// <summary>
    /// Reads the CAR_UNLOCK string, such as "1,0,0", and copies its values in order into
    /// carUnlockStatus. carUnlockStatus must already be allocated. Values past the number of
    /// prefabs are dropped, and slots beyond the saved list keep their current values. When nothing
    /// is saved yet, the current defaults are written out instead. int.Parse throws on any entry
    /// that is not an integer.
    /// </summary>
    public void LoadCarUnlockStatus()
    {
        string carUnlockStrList = PlayerPrefs.GetString("CAR_UNLOCK", string.Empty);
        if (carUnlockStrList.Length > 0)
        {
            string[] array = carUnlockStrList.Split(","[0]);
            for (int i = 0; i < array.Length; i++)
            {
                int intVal = int.Parse(array[i]);
                if (i < carPrefabs.Length)
                {
                    carUnlockStatus[i] = intVal;
                }
            }
        }
        else
        {
            SaveCarUnlockStatus();
        }
    }

    public void ResetCarUnlockStatus()
    {
        carUnlockStatus[0] = 1;
        for (int i = 1; i < carUnlockStatus.Length; i++)
        {
            carUnlockStatus[i] = 0;
        }
        SaveCarUnlockStatus();
    }

    /// <summary>
    /// Joins the flags with commas and no trailing comma. For example, [1, 0, 1] is saved as
    /// "1,0,1".
    /// </summary>
    public void SaveCarUnlockStatus()
    {
        string saveCarUnlockString = string.Empty;
        for (int i = 0; i < carUnlockStatus.Length; i++)
        {
            saveCarUnlockString += carUnlockStatus[i];
            if (i < carUnlockStatus.Length - 1)
            {
                saveCarUnlockString += ",";
            }
        }
        PlayerPrefs.SetString("CAR_UNLOCK", saveCarUnlockString);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Puts the player in the last grid slot, index totalCars - 1.
    /// </summary>
    public void SetPlayerIsLastCarInStartGrid()
    {
        playerCarPosition = totalCars - 1;
    }

    /// <summary>
    /// Wipes all track progress. It locks every cup and track, clears the won flags, and sets each
    /// best lap to 999990, then unlocks only cup 0 and its track 0. After one frame it saves and
    /// reloads, and because 999990 is above 99999 the reload turns every best lap into 1000000.
    /// </summary>
    public IEnumerator ResetPlayerProgress()
    {
        PlayerPrefs.SetString("TRACKDATA", string.Empty);
        PlayerPrefs.Save();
        for (int curCupIndex = 0; curCupIndex < trackDatabase.cupRaces.Length; curCupIndex++)
        {
            trackDatabase.cupRaces[curCupIndex].unlocked = false;
            for (int curTrackIndex = 0; curTrackIndex < trackDatabase.cupRaces[curCupIndex].cupTracks.Length; curTrackIndex++)
            {
                trackDatabase.cupRaces[curCupIndex].cupTracks[curTrackIndex].unlocked = false;
                trackDatabase.cupRaces[curCupIndex].cupTracks[curTrackIndex].won = false;
                trackDatabase.cupRaces[curCupIndex].cupTracks[curTrackIndex].bestLapTime = 999990;
            }
        }
        trackDatabase.cupRaces[0].unlocked = true;
        trackDatabase.cupRaces[0].cupTracks[0].unlocked = true;
        yield return null;
        SavePlayerProgress();
        LoadPlayerProgress();
    }

    /// <summary>
    /// Writes one "key:value" line per field, joined by NL. For cup 0, track 0 the lines are
    /// "Cup_0_unlocked:1", "Cup_0_track_0_unlocked:1", "Cup_0_track_0_won:0" and
    /// "Cup_0_track_0_bestLapTime:1000000". Booleans are saved as 1 or 0.
    /// </summary>
    public void SavePlayerProgress()
    {
        string savePlayerProgressString = string.Empty;
        for (int curCupIndex = 0; curCupIndex < trackDatabase.cupRaces.Length; curCupIndex++)
        {
            savePlayerProgressString += "Cup_" + curCupIndex + "_unlocked:" + ((!trackDatabase.cupRaces[curCupIndex].unlocked) ? "0" : "1") + NL;
            for (int curTrackIndex = 0; curTrackIndex < trackDatabase.cupRaces[curCupIndex].cupTracks.Length; curTrackIndex++)
            {
                savePlayerProgressString += "Cup_" + curCupIndex + "_track_" + curTrackIndex + "_unlocked:" + GetIntFromBoolean(trackDatabase.cupRaces[curCupIndex].cupTracks[curTrackIndex].unlocked) + NL;
                savePlayerProgressString += "Cup_" + curCupIndex + "_track_" + curTrackIndex + "_won:" + GetIntFromBoolean(trackDatabase.cupRaces[curCupIndex].cupTracks[curTrackIndex].won) + NL;
                savePlayerProgressString += "Cup_" + curCupIndex + "_track_" + curTrackIndex + "_bestLapTime:" + ConvertFloat2String(trackDatabase.cupRaces[curCupIndex].cupTracks[curTrackIndex].bestLapTime) + NL;
            }
        }
        PlayerPrefs.SetString("TRACKDATA", savePlayerProgressString);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Parses the TRACKDATA string written by SavePlayerProgress. Each key is looked up with
    /// GetArrayLine, and the text after the key is read as the value. With nothing saved, the
    /// database keeps its current values. When a track key is missing, its unlocked and won flags
    /// become false. A missing cup key leaves that cup unchanged.
    /// </summary>
    public void LoadPlayerProgress()
    {
        string playerProgress = PlayerPrefs.GetString("TRACKDATA", string.Empty);
        if (playerProgress.Length == 0)
        {
            return;
        }
        string[] progressData = playerProgress.Split(NL[0]);
        string searchString = string.Empty;
        string valueString = string.Empty;
        float bestLapTime = 0;
        for (int curCupIndex = 0; curCupIndex < trackDatabase.cupRaces.Length; curCupIndex++)
        {
            searchString = "Cup_" + curCupIndex + "_unlocked:";
            valueString = GetArrayLine(searchString, progressData);
            if (valueString.Length > 0)
            {
                trackDatabase.cupRaces[curCupIndex].unlocked = GetBooleanFromInt(int.Parse(valueString.Substring(searchString.Length, valueString.Length - searchString.Length), System.Globalization.CultureInfo.InvariantCulture));
            }
            for (int curTrackIndex = 0; curTrackIndex < trackDatabase.cupRaces[curCupIndex].cupTracks.Length; curTrackIndex++)
            {
                searchString = "Cup_" + curCupIndex + "_track_" + curTrackIndex + "_unlocked:";
                valueString = GetArrayLine(searchString, progressData);
                trackDatabase.cupRaces[curCupIndex].cupTracks[curTrackIndex].unlocked = false;
                if (null != valueString && valueString.Length > 0)
                {
                    trackDatabase.cupRaces[curCupIndex].cupTracks[curTrackIndex].unlocked = GetBooleanFromInt(int.Parse(valueString.Substring(searchString.Length, valueString.Length - searchString.Length), System.Globalization.CultureInfo.InvariantCulture));
                }
                searchString = "Cup_" + curCupIndex + "_track_" + curTrackIndex + "_won:";
                valueString = GetArrayLine(searchString, progressData);
                trackDatabase.cupRaces[curCupIndex].cupTracks[curTrackIndex].won = false;
                if (null != valueString && valueString.Length > 0)
                {
                    trackDatabase.cupRaces[curCupIndex].cupTracks[curTrackIndex].won = GetBooleanFromInt(int.Parse(valueString.Substring(searchString.Length, valueString.Length - searchString.Length), System.Globalization.CultureInfo.InvariantCulture));
                }
                searchString = "Cup_" + curCupIndex + "_track_" + curTrackIndex + "_bestLapTime:";
                valueString = GetArrayLine(searchString, progressData);
                if (null != valueString && valueString.Length > 0)
                {
                    bestLapTime = ConvertString2Float(valueString.Substring(searchString.Length, valueString.Length - searchString.Length));
                }
                else
                {
                    bestLapTime = 0;
                }
                // A missing, zero, NaN or out-of-range lap time above 99999 becomes 1000000, which
                // serves as the no-time-set value.
                if (bestLapTime == 0 || !(bestLapTime <= 99999))
                {
                    bestLapTime = 1000000f;
                }
                trackDatabase.cupRaces[curCupIndex].cupTracks[curTrackIndex].bestLapTime = bestLapTime;
            }
        }
    }

    /// <summary>
    /// Accepts either a comma or a dot as the decimal mark and then parses with the invariant
    /// culture. A string that is not a number throws.
    /// </summary>
    public float ConvertString2Float(string str)
    {
        str = str.Replace(",", ".");
        return float.Parse(str, System.Globalization.CultureInfo.InvariantCulture);
    }

    public string ConvertFloat2String(float val)
    {
        // Converts with the current culture and then replaces any comma decimal mark with a dot,
        // so ConvertString2Float can read the value back.
        string valueString = string.Empty + val;
        valueString = valueString.Replace(",", ".");
        return valueString;
    }

    public bool GetBooleanFromInt(int value)
    {
        // Only the exact value 1 counts as true, and any other integer is false.
        return (1 == value) ? true : false;
    }

    public int GetIntFromBoolean(bool value)
    {
        return (!value) ? 0 : 1;
    }

    /// <summary>
    /// Returns the first line that starts with the key, or an empty string after logging an error.
    /// Each key ends in ":" right after its index or field name, so "Cup_1_unlocked:" cannot match
    /// the line for "Cup_10_unlocked:".
    /// </summary>
    public string GetArrayLine(string lookupString, string[] data)
    {
        for (int i = 0; i < data.Length; i++)
        {
            if (data[i].StartsWith(lookupString))
            {
                return data[i];
            }
        }
        Debug.LogError("string not found in array: " + lookupString);
        return string.Empty;
    }

    /// <summary>
    /// Re-reads the in-air control pref and pushes the change to the current player car, if there
    /// is one.
    /// </summary>
    public void UpdatePlayerCarInAirControls()
    {
        UpdatePlayerInAirControlSettings();
        if (playerCarScript != null)
        {
            playerCarScript.UpdateInAirControlStatus();
        }
    }

    /// <summary>
    /// A missing Y-AXIS pref defaults to 1. The value is stored here for cars spawned later and
    /// also applied to the current player car.
    /// </summary>
    public void UpdatePlayerCarInAirYAxis()
    {
        inAirYAxis = PlayerPrefs.GetInt("Y-AXIS", 1);
        if (playerCarScript != null)
        {
            playerCarScript.inAirYAxis = inAirYAxis;
        }
    }

    /// <summary>
    /// Despite the name, this finds the range rather than an average. For acceleration, steering
    /// angle, top speed, torque, mass and suspension force, x becomes the lowest value among the
    /// prefabs and y the highest. x starts at 9999 and y at 0, so with no prefabs the vectors stay
    /// at (9999, 0).
    /// </summary>
    public void AverageCarData()
    {
        int carCount = carPrefabs.Length;
        carDataAcceleration = new Vector2(9999f, 0f);
        carDataSteeringAngle = new Vector2(9999f, 0f);
        carDataHighspeed = new Vector2(9999f, 0f);
        carDataTorque = new Vector2(9999f, 0f);
        carDataWeight = new Vector2(9999f, 0f);
        carDataShocks = new Vector2(9999f, 0f);
        for (int i = 0; i < carCount; i++)
        {
            Car c = (Car)carPrefabs[i].GetComponent(typeof(Car));
            if (c.maxAcceleration < carDataAcceleration.x)
            {
                carDataAcceleration.x = c.maxAcceleration;
            }
            if (c.maxAcceleration > carDataAcceleration.y)
            {
                carDataAcceleration.y = c.maxAcceleration;
            }
            if (c.maxSteeringAngle < carDataSteeringAngle.x)
            {
                carDataSteeringAngle.x = c.maxSteeringAngle;
            }
            if (c.maxSteeringAngle > carDataSteeringAngle.y)
            {
                carDataSteeringAngle.y = c.maxSteeringAngle;
            }
            if (c.highSpeed < carDataHighspeed.x)
            {
                carDataHighspeed.x = c.highSpeed;
            }
            if (c.highSpeed > carDataHighspeed.y)
            {
                carDataHighspeed.y = c.highSpeed;
            }
            if (c.maxTorque < carDataTorque.x)
            {
                carDataTorque.x = c.maxTorque;
            }
            if (c.maxTorque > carDataTorque.y)
            {
                carDataTorque.y = c.maxTorque;
            }
            if (c.rigidbody.mass < carDataWeight.x)
            {
                carDataWeight.x = c.rigidbody.mass;
            }
            if (c.rigidbody.mass > carDataWeight.y)
            {
                carDataWeight.y = c.rigidbody.mass;
            }
            if (c.suspensionForce < carDataShocks.x)
            {
                carDataShocks.x = c.suspensionForce;
            }
            if (c.suspensionForce > carDataShocks.y)
            {
                carDataShocks.y = c.suspensionForce;
            }
        }
    }

    /// <summary>
    /// After 0.7 seconds, finds the level root under one of two names and turns off shadow casting
    /// on every "Combined mesh" child. Only meshes with a ground_1 material still receive shadows.
    /// </summary>
    public IEnumerator DisablesShadowsOnCombinedMeshes()
    {
        yield return new WaitForSeconds(0.7f);
        GameObject rootGo = GameObject.Find("_level-01 Cinema");
        if (null == rootGo)
        {
            rootGo = GameObject.Find("Industry Level(Clone)");
        }
        foreach (Transform child in rootGo.transform)
        {
            if (child.name.Equals("Combined mesh"))
            {
                if (child.renderer.material.name.StartsWith("ground_1"))
                {
                    child.renderer.castShadows = false;
                    child.renderer.receiveShadows = true;
                }
                else
                {
                    child.renderer.castShadows = false;
                    child.renderer.receiveShadows = false;
                }
            }
        }
    }

    /// <summary>
    /// Control is allowed only when IN_AIR_CONTROL is 1, which is also the default. Help is always
    /// switched on here.
    /// </summary>
    public void UpdatePlayerInAirControlSettings()
    {
        int controlSetting = PlayerPrefs.GetInt("IN_AIR_CONTROL", 1);
        if (1 == controlSetting)
        {
            inAirControlControlAllowed = true;
        }
        else
        {
            inAirControlControlAllowed = false;
        }
        inAirControlHelpAllowed = true;
    }

    /// <summary>
    /// Marks the first five tracks of the selected cup as unlocked and won. It does not save them.
    /// </summary>
    public void DebugUnlockCurrentCup()
    {
        for (int i = 0; i < 5; i++)
        {
            trackDatabase.cupRaces[guiSystem.GetSelectedCup()].cupTracks[i].unlocked = true;
            trackDatabase.cupRaces[guiSystem.GetSelectedCup()].cupTracks[i].won = true;
        }
    }

    /// <summary>
    /// Returns null until carTexturesLoaded is set. index must lie inside carMaterialsModified.
    /// </summary>
    public Material GetCarHighresMaterial(int index)
    {
        if (carTexturesLoaded)
        {
            return carMaterialsModified[index];
        }
        return null;
    }

    /// <summary>
    /// Loads a texture bundle, on web players from the data folder and in the OSX editor from the
    /// folder above it. Each car material is cloned into carMaterialsModified with " (Modified)"
    /// added to its name, and every texture in the bundle whose name matches a clone's main texture
    /// replaces that texture. carMaterialsModified must be at least as long as carMaterials.
    /// </summary>
    public IEnumerator StreamCarTextures()
    {
        Debug.Log("StreamCarTextures start.");
        string assetUrl = "4x4OffroadCarTextures.unity3d";
        WWW game4x4 = null;
        if (Application.platform == RuntimePlatform.OSXWebPlayer || Application.platform == RuntimePlatform.WindowsWebPlayer)
        {
            string assetFilePath = Application.dataPath + "/";
            game4x4 = new WWW(assetFilePath + assetUrl);
        }
        else
        {
            if (Application.platform == RuntimePlatform.OSXEditor)
            {
                game4x4 = new WWW("file://" + Application.dataPath + "/../" + assetUrl);
            }
        }
        yield return game4x4;
        Debug.Log("StreamCarTextures finished.");
        UnityEngine.Object[] textures = game4x4.assetBundle.LoadAll(typeof(Texture));
        for (int i = 0; i < carMaterials.Length; i++)
        {
            carMaterialsModified[i] = new Material(carMaterials[i]);
            carMaterialsModified[i].name = carMaterialsModified[i].name + " (Modified)";
        }
        yield return null;
        for (int i = 0; i < carMaterialsModified.Length; i++)
        {
            for (int j = 0; j < textures.Length; j++)
            {
                if (carMaterialsModified[i].mainTexture.name == textures[j].name)
                {
                    carMaterialsModified[i].mainTexture = (Texture)textures[j];
                }
            }
        }
        carTexturesLoaded = true;
    }

    /// <summary>
    /// Forwards a reset to the player car, and does nothing when no player car exists.
    /// </summary>
    public void ResetCar()
    {
        if (playerCarScript != null)
        {
            playerCarScript.ResetCar();
        }
    }

    /// <summary>
    /// Reads the selected track's gameCenterName, using the cup and race indices from the GUI.
    /// </summary>
    public string GetCurrentTrackGameCenterName()
    {
        return trackDatabase.cupRaces[guiSystem.GetSelectedCup()].cupTracks[guiSystem.GetSelectedRace()].gameCenterName;
    }

    public void ExitGame()
    {
        PlayerPrefs.Save();
        Application.Quit();
    }

    /// <summary>
    /// Finds the scene's GameManager once and caches it. When none exists it logs a message and
    /// returns null, and the search repeats on the next call.
    /// </summary>
    public static GameManager GetInstance()
    {
        if (null == instance)
        {
            instance = (GameManager)FindObjectOfType(typeof(GameManager));
            if (null == instance)
            {
                Debug.Log("Could not locate a GameManager object. You have to have exactly one instance in the scene.");
            }
        }
        return instance;
    }

    public void Main()
    {
    }
}
