/*
 * The game's three levels, built in code as the host: just the objects and fields that the scripts
 * look up or are wired to, with blank placeholders for art and sounds. Level 0 is the loading
 * screen, level 1 the music, level 2 the main level with the menus, the HUD, the cars and the track
 * database.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;

public static class Levels
{
    public const int CarCount = 27;
    static readonly string[] CupNames = { "Bronze Cup", "Silver Cup", "Gold Cup", "Platinum Cup", "Master Cup" };
    static readonly string[] TrackNames = { "Dust Bowl", "Scrap Yard", "Rust Belt", "Mud Flats", "Crane Alley" };

    /// <summary>Registers levels 0, 1 and 2 with the engine.</summary>
    public static void Register()
    {
        // Each level number is paired with the method that builds its objects; Program.Main calls
        // Register before it loads level 0, so the builders must be in place first.
        Host.RegisterLevel(0, BuildLoading);
        Host.RegisterLevel(1, BuildMusic);
        Host.RegisterLevel(2, BuildMain);
    }

    /// <summary>The track that every cup track and free drive use, in TrackManager's save format.</summary>
    public static string TrackText => File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Data", "Track.txt"));

    /// <summary>
    /// Obj sets the parent before it sets localPosition, so the position is relative to the parent;
    /// with no parent it is relative to the scene root, and the default position is the origin.
    /// </summary>
    static GameObject Obj(string name, Transform parent = null, Vector3 position = default)
    {
        var go = new GameObject(name);
        if (parent != null) go.transform.parent = parent;
        go.transform.localPosition = position;
        return go;
    }

    /// <summary>
    /// Add uses the non-generic AddComponent with typeof and casts the result, so every helper
    /// below returns the component typed as asked.
    /// </summary>
    static T Add<T>(GameObject go) where T : Component => (T)go.AddComponent(typeof(T));
    static UILabel Label(string name, Transform parent) => Add<UILabel>(Obj(name, parent));
    static UISlicedSprite Sprite(string name, Transform parent) => Add<UISlicedSprite>(Obj(name, parent));
    /// <summary>
    /// Mat makes a placeholder material whose 4×4 texture carries the same name as the material.
    /// </summary>
    static Material Mat(string name) => new Material { name = name, mainTexture = new Texture2D(4, 4) { name = name } };
    static AudioClip Clip(string name) => new AudioClip(name, 1f);

    /// <summary>
    /// Rend gives the object a MeshRenderer and sets its sharedMaterial to the given material.
    /// </summary>
    static Renderer Rend(GameObject go, Material m)
    {
        var r = Add<MeshRenderer>(go);
        r.sharedMaterial = m;
        return r;
    }

    /// <summary>
    /// Box colliders are solid unless trigger is passed as true; only the waypoint below asks for a
    /// trigger.
    /// </summary>
    static BoxCollider Box(GameObject go, Vector3 size, bool trigger = false)
    {
        var c = Add<BoxCollider>(go);
        c.size = size;
        c.isTrigger = trigger;
        return c;
    }

    /// <summary>
    /// Level 0 holds nothing but the loading screen, with a 700×450 blank texture and an empty
    /// skin.
    /// </summary>
    static void BuildLoading()
    {
        var loading = Add<LoadingScreen>(Obj("LoadingScreen"));
        loading.loadingScreen = new Texture2D(700, 450) { name = "loading" };
        loading.guiSkin = new GUISkin { name = "skin" };
    }

    /// <summary>
    /// MusicObject is used twice: it is the whole of level 1, and level 2 builds another one to
    /// make GameManager's music prefab.
    /// </summary>
    static GameObject MusicObject()
    {
        // The AudioSource is added before MusicManager, so the object already holds one when
        // MusicManager is added.
        var go = Obj("_MusicManager");
        Add<AudioSource>(go);
        var music = Add<MusicManager>(go);
        // Four clip slots are set up, and only the first one is filled.
        music.downloadedClips = new AudioClip[] { Clip("intro"), null, null, null };
        return go;
    }

    /// <summary>
    /// The built object stays in the scene, so its return value is not needed here.
    /// </summary>
    static void BuildMusic() => MusicObject();

    static void BuildMain()
    {
        // Managers
        var gm = Add<GameManager>(Obj("GameManager"));
        // The track database is filled before TrackManager gets a reference to it and before the
        // track prefabs are built.
        var db = Add<TrackDatabase>(Obj("TrackDatabase"));
        var tm = Add<TrackManager>(Obj("TrackManager"));
        Add<WaypointManager>(Obj("WaypointManager"));
        // An empty object at the origin that carries only the Respawn tag.
        Obj("Respawn").tag = "Respawn";
        BuildTrackDatabase(db);
        tm.trackDatabase = db;
        BuildTrackPrefabs(tm);

        // Camera rig
        var rig = Add<CameraManager>(Obj("CameraManager"));
        // SmoothFollow moves the parent; the shake offsets the camera around it.
        var follow = Obj("Camera Follow", rig.transform, new Vector3(0, 3, -6));
        // This one SmoothFollow is shared by the camera rig, the GameManager and the InputManager.
        var smooth = Add<SmoothFollow>(follow);
        var camGo = Obj("Main Camera", follow.transform);
        camGo.tag = "MainCamera";
        Add<Camera>(camGo);
        Add<HighresScreenshot>(camGo);
        // CameraShake stores the camera's local position when a shake begins; that position is
        // zero here, so the shake moves the camera around the follow object's origin.
        rig.camShake = Add<CameraShake>(camGo);
        rig.smoothFollow = smooth;
        var arrowRoot = Obj("Direction Arrow Root", rig.transform, new Vector3(0, 1, 2));
        rig.directionArrowRootTransform = arrowRoot.transform;
        rig.camDirectionArrow = Obj("Direction Arrow", arrowRoot.transform);
        rig.offscreenDirectionArrow = Obj("Offscreen Direction Arrow", arrowRoot.transform);
        // The offscreen arrow and the camera arrow are both children of the arrow root, and the
        // DirectionArrow is given the camera arrow's transform.
        Add<DirectionArrow>(rig.offscreenDirectionArrow).parentArrowTransform = rig.camDirectionArrow.transform;
        gm.cameraTargetPoint = Obj("Camera Target Point");
        gm.smoothFollow = smooth;
        // Three ranking markers named "Rank Number 1" to "Rank Number 3", each with its own
        // material (rank_1 to rank_3) and a LookAtCamera.
        gm.rankingNumbers = Enumerable.Range(1, 3).Select(i =>
        {
            var n = Obj("Rank Number " + i);
            Rend(n, Mat("rank_" + i));
            Add<LookAtCamera>(n);
            return n;
        }).ToArray();

        // Sounds
        var sm = Obj("_SoundManager");
        Add<SoundManager>(sm);
        // One object carries fifteen AudioSources with clips sound_0 to sound_14, added in that
        // order.
        for (int i = 0; i < 15; i++) Add<AudioSource>(sm).clip = Clip("sound_" + i);

        // Menus
        var gui = Add<Gui>(Obj("Gui"));
        // Gui, GameManager and TrackManager all hold the same TrackDatabase, so unlocks and best
        // times written through one of them are seen by the others.
        gm.guiSystem = gui;
        gui.trackDatabase = db;
        gm.trackDatabase = db;
        var ui = Obj("UI Root").transform;
        gui.cameraBackground = Obj("Camera Background", ui);
        Add<Camera>(gui.cameraBackground);
        gui.demoCarLight = Add<Light>(Obj("Demo Car Light", ui));
        var bg = Obj("MenuBackgroundPlane", ui);
        // The background plane gets its UISlicedSprite before MenuBackgroundPlane is added.
        Add<UISlicedSprite>(bg);
        gui.menuBackgroundPlane = Add<MenuBackgroundPlane>(bg);

        var main = gui.menuMain = Obj("Main Menu", ui);
        var cash = Add<UpdatePlayerCash>(Obj("MainCash", main.transform));
        cash.gameManager = gm;
        // The cash label is placed on the same object as UpdatePlayerCash, not on a child.
        cash.label = Add<UILabel>(cash.gameObject);
        var gc = Add<GameCenterHelper>(Obj("GameCenter", main.transform));
        gc.button = Obj("GameCenter Button", gc.transform);

        var options = Obj("Options Menu", ui).transform;
        gui.volSlider = Add<UISlider>(Obj("SoundVolume", options));
        gui.musicSlider = Add<UISlider>(Obj("MusicVolume", options));
        gui.steeringSensitivitySlider = Add<UISlider>(Obj("SteeringSensitivity", options));
        gui.balancingCheckbox = Add<UICheckbox>(Obj("Balancing", options));
        gui.popupList = Add<UIPopupList>(Obj("YAxis", options));

        var car = gui.menuCarSelection = Obj("Car Selection Menu", ui);
        Transform c = car.transform;
        gui.carCategoryLabel = Label("CarCategory", c);
        gui.carSelectionCarLabel = Label("CarName", c);
        gui.carSelectionCarPrice = Label("CarPrice", c);
        gui.carSelectionPlayerCash = Label("CarMenuCash", c);
        gui.carSelectionRaceButton = Obj("RaceButton", c);
        gui.carSelectionBuyButton = Obj("BuyButton", c);
        // These two labels are stored as GameObjects, so their text is set through GetComponent.
        gui.carSelectionNotEnoughMoneyLabel = Label("NotEnoughMoney", c).gameObject;
        gui.carSelectionNotEnoughMoneyLabel.GetComponent<UILabel>().text = "Not enough money!";
        gui.carSelectionBonusCarsLabel = Label("BonusCars", c).gameObject;
        gui.carSelectionBonusCarsLabel.GetComponent<UILabel>().text = "Bonus car: win every track to unlock";
        gui.carSelectionLockedStamp = Sprite("CarLockedStamp", c);
        gui.carSelectionBackButtonMainMenu = Obj("CarBackToMain", c);
        gui.carSelectionBackButtonCupSelection = Obj("CarBackToCups", c);
        // Six rating rows, each with five star sprites named from the row, for example
        // RatingHighSpeedStar1 to RatingHighSpeedStar5.
        gui.ratings = new[] { "HighSpeed", "Acceleration", "Torque", "Steering", "Weight", "Shocks" }.Select(n =>
        {
            var r = Add<RatingManager>(Obj("Rating" + n, c));
            r.sprites = Enumerable.Range(1, 5).Select(i => Sprite("Rating" + n + "Star" + i, r.transform)).ToArray();
            return r;
        }).ToArray();

        var cup = gui.menuCupSelection = Obj("Cup Selection Menu", ui);
        Transform u = cup.transform;
        gui.cupSelectionWinPreviousCupToUnlock = Label("WinPreviousCup", u);
        gui.cupSelectionWinPreviousCupToUnlock.text = "Win the previous cup to unlock";
        gui.cupSelectionLockedStamp = Sprite("CupLockedStamp", u);
        gui.cupSelectionCupName = Label("CupName", u);
        gui.cupSelectionYourCash = Label("CupCash", u);
        gui.cupSelectionCupInfoText = Label("CupInfo", u);
        // Every cup has five tracks, so every per-track array on the cup screen has five slots.
        gui.cupSelectionNumbers = new UILabel[5];
        gui.cupSelectionTrackNames = new UILabel[5];
        gui.cupSelectionBestTimes = new UILabel[5];
        gui.cupSelectionButtons = new GameObject[5];
        gui.cupSelectionButtonText = new UILabel[5];
        gui.cupSelectionGreenHook = new UISlicedSprite[5];
        for (int i = 0; i < 5; i++)
        {
            gui.cupSelectionNumbers[i] = Label("TrackNumber" + (i + 1), u);
            // Row numbers read "1." to "5."; each button's text label is a child of its button.
            gui.cupSelectionNumbers[i].text = (i + 1) + ".";
            gui.cupSelectionTrackNames[i] = Label("TrackName" + (i + 1), u);
            gui.cupSelectionBestTimes[i] = Label("BestTime" + (i + 1), u);
            gui.cupSelectionButtons[i] = Obj("ButtonTrack" + (i + 1), u);
            gui.cupSelectionButtonText[i] = Label("TrackButton" + (i + 1), gui.cupSelectionButtons[i].transform);
            gui.cupSelectionGreenHook[i] = Sprite("WonHook" + (i + 1), u);
        }
        gui.cupSelectionUnlockNextCupButton = Obj("UnlockNextCupButton", u);
        // The CarSelectionMenu sits on the cup selection menu object and gets the same lock label
        // and stamp as Gui.
        var cupMenu = Add<CarSelectionMenu>(cup);
        cupMenu.winPreviousLabel = gui.cupSelectionWinPreviousCupToUnlock;
        cupMenu.lockedStamp = gui.cupSelectionLockedStamp;

        gui.menuFreedriveLocked = Obj("Freedrive Locked Menu", ui);
        Transform f = gui.menuFreedriveLocked.transform;
        gui.freedriveLockedLabelMain = Label("FreedriveLocked", f);
        gui.freedriveLockedLabelSilverCup = Label("FreedriveSilverCup", f);
        gui.freedriveLockedMoney = Label("FreedriveCash", f);
        gui.freedriveLockedUnlockButton = Obj("UnlockFreedriveButton", f);
        gui.menuFreedrive = Obj("Freedrive Menu", ui);

        gui.menuGame = Obj("Game Menu", ui);
        Transform g = gui.menuGame.transform;
        gui.gameCashBalance = Label("GameCash", g);
        gui.menuGamePause = Obj("Pause Menu", ui);
        // Main Menu stays active, and every other panel, including the options panel, starts
        // hidden. Program's panel table switches them by these exact names.
        foreach (GameObject menu in new[] { gui.menuCarSelection, gui.menuCupSelection, gui.menuFreedriveLocked, gui.menuFreedrive, gui.menuGame, gui.menuGamePause, options.gameObject })
            menu.SetActiveRecursively(false);

        // Demo car stand, high above the track
        var move = Add<MoveDemoCar>(Obj("MoveDemoCar", null, new Vector3(0, 100, 0)));
        move.mover = Obj("Demo Car Mover", null, new Vector3(-10, 100, 0));
        gui.demoCarRotateObject = Obj("Demo Car Rotate", move.mover.transform);
        var rotate = Add<RotateDemoCar>(gui.demoCarRotateObject);
        // RotateDemoCar is given the transform of its own object.
        rotate.t = gui.demoCarRotateObject.transform;
        rotate.speed = 0.5f;

        // Input and HUD
        var input = Add<InputManager>(Obj("InputManager"));
        input.smoothFollow = smooth;
        var hud = Obj("HUD").transform;
        var controls = Obj("HUDControlsManager", hud);
        // The GUITexture is added before HUDControlsManager on the same object.
        Add<GUITexture>(controls);
        Add<HUDControlsManager>(controls);
        Add<HUDCashManager>(Obj("HUDCashManager", hud)).gui = gui;
        var countdown = Add<HUDCountdownManager>(Obj("HUDCountdownManager", hud));
        countdown.sprite3 = Sprite("Countdown3", countdown.transform);
        countdown.sprite2 = Sprite("Countdown2", countdown.transform);
        countdown.sprite1 = Sprite("Countdown1", countdown.transform);
        countdown.spriteGo = Sprite("CountdownGo", countdown.transform);
        var crash = Add<HUDCrashCashMessageManager>(Obj("HUDCrashCashMessageManager", hud));
        crash.label = Label("CrashCash", crash.transform);
        var inAir = Add<HUDInAirControlsManager>(Obj("HUDInAirControlsManager", hud));
        inAir.label = Label("InAirControls", inAir.transform);
        inAir.label.text = "Tilt to balance in the air";
        gm.keyboardInAirControls = inAir;
        // The lap, lap time, message and rank labels are children of the HUD root, not of their
        // manager objects.
        Add<HUDLapsManager>(Obj("HUDLapsManager", hud)).label = Label("Laps", hud);
        Add<HUDLaptimeManager>(Obj("HUDLaptimeManager", hud)).label = Label("LapTime", hud);
        Add<HUDMessageManager>(Obj("HUDMessageManager", hud)).gameMessageDisplay = Label("Message", hud);
        var flag = Add<HUDRaceOverFlagManager>(Obj("HUDRaceOverFlagManager", hud));
        flag.sprite = Sprite("RaceOverFlag", flag.transform);
        // Only the race-over flag sprite gets a collider, a solid unit box.
        Box(flag.sprite.gameObject, Vector3.one);
        var over = Add<HUDRaceOverManager>(Obj("HUDRaceOverManager", hud));
        over.frontText1 = Label("RaceOverHeadline", over.transform);
        over.frontText2 = Label("RaceOverLeft", over.transform);
        over.frontText3 = Label("RaceOverRight", over.transform);
        over.unlockStatusText = Label("RaceOverUnlock", over.transform);
        Add<HUDRankingManager>(Obj("HUDRankingManager", hud)).label = Label("Rank", hud);

        // Markers, effects, store and helpers
        Add<CheckpointArrow>(Obj("CheckpointArrow"));
        var blink = Obj("CheckpointBlinkPlane");
        Rend(blink, Mat("blink"));
        Add<CheckpointBlinkPlane>(blink);
        var skid = Obj("Skidmarks");
        Add<MeshFilter>(skid);
        Rend(skid, Mat("skidmarks"));
        Add<Skidmarks>(skid);
        Add<StoreManager>(Obj("StoreManager")).msgLabel = Label("StoreMessage", ui);
        Add<TapJoyOfferManager>(Obj("TapJoyOfferManager"));
        Add<DriverNameManager>(Obj("DriverNameManager"));

        // Prefabs
        gm.musicManagerPrefab = Host.MakePrefab(MusicObject());
        var dust = Obj("Dust Emitter");
        Add<ParticleEmitter>(dust);
        gm.dustEmitterPrefab = Host.MakePrefab(dust);
        // All 27 cars share this one sparks object.
        var sparks = Host.MakePrefab(Obj("Collision Sparks"));
        // Both material arrays must exist before the car prefabs are built, because CarPrefab
        // writes gm.carMaterials[i]. carMaterialsModified is left with empty slots.
        gm.carMaterials = new Material[CarCount];
        gm.carMaterialsModified = new Material[CarCount];
        gm.carPrefabs = Enumerable.Range(0, CarCount).Select(i => CarPrefab(i, gm, sparks)).ToArray();

        // The level's ground, a scene prefab instantiated as the scene holds it
        var level = Obj("Industry Level");
        Add<CombineChildren>(level);
        var ground = Obj("Ground", level.transform, new Vector3(0, 0.5f, 15));
        ground.layer = 12;
        Box(ground, new Vector3(400, 1, 400));
        Rend(ground, Mat("ground_1"));
        Rend(Obj("Wall", level.transform, new Vector3(0, 2, 200)), Mat("wall_1"));
        // GameManager keeps the instantiated copy, not the prefab.
        gm.industryLevelRootGO = (GameObject)UnityEngine.Object.Instantiate(Host.MakePrefab(level), Vector3.zero, Quaternion.identity);
    }

    static void BuildTrackDatabase(TrackDatabase db)
    {
        // TrackText reads the file on every access, so it is read once here and the same text is
        // used for free drive and all 25 cup tracks.
        string track = TrackText;
        db.freedriveTrack = track;
        // Only cup 0 and its first track start unlocked. The AI speed modifier runs 0.80, 0.85 …
        // 1.00 for cups 0 to 4. A track's price is (c*5+t)*10000: for cup 2, track 3 that is
        // 13*10000 = 130000, and the prices top out at 240000. Names follow the pattern "Dust Bowl
        // 1", and game centre names the pattern "track_2_3".
        db.cupRaces = Enumerable.Range(0, 5).Select(c => new Cup
        {
            name = CupNames[c],
            unlocked = c == 0,
            overviewDisplayText = "Five tracks, ten drivers. Finish in the top 3 to win cash.",
            aiSpeedModifier = 0.8f + c * 0.05f,
            minWinRank = 3,
            cupTracks = Enumerable.Range(0, 5).Select(t => new Track
            {
                name = TrackNames[t] + " " + (c + 1),
                gameCenterName = "track_" + c + "_" + t,
                unlockPrice = (c * 5 + t) * 10000,
                trackData = track,
                unlocked = c == 0 && t == 0,
                bestLapTime = 1000000f,
            }).ToArray(),
        }).ToArray();
    }

    static void BuildTrackPrefabs(TrackManager tm)
    {
        // Waypoints are given this same three-material array.
        tm.materials = new[] { Mat("waypoint"), Mat("checkpoint"), Mat("start") };
        // Prop names its material by the lower-cased object name, for example "sideway block".
        GameObject Prop(string name, string tag, int layer)
        {
            var go = Obj(name);
            go.tag = tag;
            go.layer = layer;
            Rend(go, Mat(name.ToLowerInvariant()));
            return go;
        }
        // The waypoint is the only prop on layer 8, and its collider is a trigger.
        var waypoint = Prop("Waypoint", "Waypoint", 8);
        Box(waypoint, Vector3.one, true);
        Add<Waypoint>(waypoint).materials = tm.materials;
        var props = new[] { waypoint, Prop("Sideway Block", "Sideway Block", 0), Prop("Ramp 1", "Ramp 1", 0), Prop("Ramp 2", "Ramp 2", 0),
            Prop("Ramp 3", "Ramp 3", 0), Prop("Direction Hint Plane", "Direction Hint Plane", 0) };
        // Skip(1).Take(4) picks Sideway Block and the three ramps for solid unit boxes; the
        // Direction Hint Plane gets no collider.
        foreach (GameObject p in props.Skip(1).Take(4)) Box(p, Vector3.one);
        // propPrefabs keeps the array order, with the waypoint at index 0.
        tm.propPrefabs = props.Select(Host.MakePrefab).ToArray();
        // Pole pieces share the "Untagged" tag and layer 0, and keep the order of this list.
        tm.polePrefabs = new[] { "Pole", "Pole Connection", "Start Signals", "Checkpoint Signals", "Curb Left", "Curb Right" }
            .Select(n => Host.MakePrefab(Prop(n, "Untagged", 0))).ToArray();
    }

    static GameObject CarPrefab(int i, GameManager gm, GameObject sparks)
    {
        // Indices 0–9 are Monster_Trucks, 10–19 Rat_Buggies, 20–24 Heavy_Trucks and 25–26 Busses.
        CarCategory category = i < 10 ? CarCategory.Monster_Trucks : i < 20 ? CarCategory.Rat_Buggies : i < 25 ? CarCategory.Heavy_Trucks : CarCategory.Busses;
        string[] kinds = { "Monster", "Buggy", "Hauler", "Bus" };
        // The number counts from 1 within the group. For i = 22 the category is Heavy_Trucks, so
        // the number is 22−20+1 = 3 and the name is "Hauler 3". This needs the enum order to match
        // kinds and the start array.
        int number = i - new[] { 0, 10, 20, 25 }[(int)category] + 1;
        var root = Obj("Car " + i);
        root.tag = "Car";
        root.layer = 9;
        var body = Add<Rigidbody>(root);
        // Mass runs from 1200 for car 0 to 2240 for car 26.
        body.mass = 1200 + i * 40;
        Box(root, new Vector3(1.8f, 1f, 3.6f));
        // Three sources are added in the order engine, crash, engine start.
        foreach (string s in new[] { "engine", "crash", "engine start" }) Add<AudioSource>(root).clip = Clip(s);
        // This one material is stored in GameManager and used as the first skin, on the body and
        // on all four wheel graphics.
        var material = gm.carMaterials[i] = Mat("car_" + i);
        var carScript = Add<Car>(root);
        var ai = Add<AI>(root);
        // This disables the AI component itself, which is separate from its aiEnabled flag.
        ai.enabled = false;
        carScript.carCategory = category;
        carScript.carName = kinds[(int)category] + " " + number;
        // The stats grow with the index. For i = 13: acceleration 86, steering 33, high speed 38,
        // torque 40+6*3 = 58, suspension 215 and price 215000.
        carScript.maxAcceleration = 60 + i * 2;
        carScript.maxSteeringAngle = 30 + i % 10;
        carScript.highSpeed = 25 + i;
        carScript.maxTorque = 40 + i % 7 * 3;
        carScript.suspensionForce = 150 + i * 5;
        carScript.unlockPrice = 20000 + i * 15000;
        carScript.frontWheelSteering = true;
        // Even-numbered cars drive all four wheels; odd-numbered cars drive only the rear wheels.
        carScript.frontWheelDrive = i % 2 == 0;
        carScript.rearWheelDrive = true;
        carScript.particleCollisionSparks = sparks;
        carScript.carSkin = new[] { material, Mat("car_" + i + "_skin_2") };
        carScript.bodyGraphicsObject = Obj("Body", root.transform);
        Rend(carScript.bodyGraphicsObject, material);
        // The four wheels sit at x −0.8 then +0.8, first at z +1.2 and then at z −1.2, and the
        // three wheel arrays below keep this order.
        var positions = new[] { new Vector3(-0.8f, -0.6f, 1.2f), new Vector3(0.8f, -0.6f, 1.2f), new Vector3(-0.8f, -0.6f, -1.2f), new Vector3(0.8f, -0.6f, -1.2f) };
        carScript.wheels = new Wheel[4];
        carScript.wheelTransforms = new Transform[4];
        carScript.wheelGraphics = new GameObject[4];
        for (int w = 0; w < 4; w++)
        {
            var wheelGo = Obj("Wheel " + w, root.transform, positions[w]);
            var wheel = Add<Wheel>(wheelGo);
            wheel.wheelRadius = 0.31f;
            wheel.suspensionRange = 0.3f;
            // Only the suspension force differs from car to car; every other wheel value is the
            // same for all cars.
            wheel.suspensionForce = carScript.suspensionForce;
            wheel.suspensionDamp = 17;
            wheel.compressionFrictionFactor = 0.5f;
            wheel.sidewaysFriction = 20;
            wheel.sidewaysDamp = 2;
            wheel.sidewaysSlipVelocity = 4;
            wheel.sidewaysSlipForce = 300;
            wheel.sidewaysSlipFriction = 8;
            wheel.sidewaysStiffnessFactor = 0.5f;
            wheel.forwardFriction = 20;
            wheel.forwardSlipVelocity = 4;
            wheel.forwardSlipForce = 300;
            wheel.forwardSlipFriction = 8;
            wheel.forwardStiffnessFactor = 0.5f;
            var graphic = Obj("Graphic", wheelGo.transform);
            Rend(graphic, material);
            carScript.wheels[w] = wheel;
            carScript.wheelTransforms[w] = wheelGo.transform;
            carScript.wheelGraphics[w] = graphic;
        }
        // The returned value is what gm.carPrefabs stores, indexed like the car numbers.
        return Host.MakePrefab(root);
    }
}
