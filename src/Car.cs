/*
 * Simulates one race car on a Unity rigidbody and tracks its race progress. Start configures the
 * four Wheel components, the car's audio sources, optional dust emitters and race counters. Update
 * reads player input when manualInput is set, refreshes the lapPointsCompare ranking score, drives
 * skidmarks and dust, and pays out airtime. FixedUpdate turns steeringInput and motorInput into
 * wheel rotations and wheel speeds through a small motor model. Waypoint triggers feed
 * CheckLapStatus, which advances checkpoints, counts laps and, when the player finishes, hands the
 * car to its AI component. SetupStartWaypoint sets the destinations those trigger checks compare
 * against, and StartRace starts lap timing and makes the rigidbody non-kinematic.
 */
using UnityEngine;
using System.Collections;

[System.Serializable]
public class Car : MonoBehaviour {

	/// <summary>
	/// Chooses the wheel radius in Start and the maximum engine volume in FadeInEngineSound;
	/// categories not matched there keep the defaults.
	/// </summary>
	public CarCategory carCategory;
	public string carName;
	
	/// <summary>
	/// FixedUpdate rotates indices 0 and 1 for front steering and 2 and 3 for rear steering, with
	/// opposite sign.
	/// </summary>
	public Transform[] wheelTransforms;
	/// <summary>
	/// Start, SetSkin and SetNewMaterial each index exactly the first four entries.
	/// </summary>
	public GameObject[] wheelGraphics;
	public bool frontWheelSteering;
	public bool rearWheelSteering;
	public bool frontWheelDrive;
	public bool rearWheelDrive;

	/// <summary>
	/// FixedUpdate blends steeringAngle from maxSteeringAngle at rest to minSteeringAngle at
	/// highSpeed; at 15 units/s that is Lerp(45, 6, 0.5) = 25.5 degrees.
	/// </summary>
	public float minSteeringAngle = 6f;
	public float maxSteeringAngle = 45.0f;

	public float highSpeed = 30.0f;

	/// <summary>
	/// Motor model constants used in FixedUpdate: motorMass divides acceleration, motorDrag slows
	/// motorSpeed, and torque falls from maxTorque/30 to minTorque/30 as motorSpeed approaches
	/// maxMotorSpeed.
	/// </summary>
	public float motorMass = 1.0f;
	public float motorDrag = 0.0f;
	public float maxAcceleration = 80.0f;
	public float maxMotorSpeed = 40.0f; 
	public float minTorque = 35.0f;
	public float maxTorque = 45.0f;

	/// <summary>
	/// Applied to the rigidbody in Start; the negative Y places it below the transform origin.
	/// </summary>
	public Vector3 centerOfMass = new Vector3(0,-0.32f,0);



	/// <summary>
	/// Needs at least four entries; 0 and 1 are front, 2 and 3 rear, matching the drive flags and
	/// the two rear dust emitters.
	/// </summary>
	public Wheel[] wheels;



	
	/// <summary>
	/// Set from the keyboard or InputManager only while manualInput is on; FixedUpdate reads it for
	/// wheel rotation and in-air torque.
	/// </summary>
	public float steeringInput;


	
	/// <summary>
	/// The absolute value of motorInput scales torque, while its sign sets the direction of
	/// acceleration.
	/// </summary>
	public float motorInput;
	public float motorTorque;
	public float motorAccel;
	public float motorSpeed;
	public float steeringAngle;
	
	/// <summary>
	/// Copied into every wheel in Start, so later changes don't reach the wheels.
	/// </summary>
	public int suspensionForce = 190;
	
	/// <summary>
	/// Marks the player-controlled car: it gates input reading, airtime payouts, crash cash,
	/// checkpoint messages and reset limits.
	/// </summary>
	private bool manualInput = false;
	/// <summary>
	/// Required before keyboard throttle, reset and handbrake are read in the editor, and before
	/// in-air control applies.
	/// </summary>
	public bool inputEnabled = false;
	public bool aiCar = false;
	
	
	
	/// <summary>
	/// Derived each FixedUpdate from velocity to set engine pitch.
	/// </summary>
	public float soundRPM;
	public AudioSource crashSound;
	public AudioSource engineSound;
	public AudioSource engineStartSound;
	public GameObject particleCollisionSparks;
	
	public Collider[] carColliders;
	
	/// <summary>
	/// Start overwrites this with a random value between 0.6 and 0.7.
	/// </summary>
	public	float					  engineBasePitchHeight = 0.7f;
	
	
	/// <summary>
	/// Signed velocity along the car's forward axis, negative while rolling backwards; it also
	/// scales dust emission.
	/// </summary>
	public	float					  speed;
	
	/// <summary>
	/// Earliest time the crash sound may play again; each played crash pushes it
	/// nextColIntervalTime (0.2 s) ahead.
	/// </summary>
	private	float					  nextAllowedCollisionTime;
	private float					  nextColIntervalTime = 0.2f;
	
	// handle skidmarks here        
	private	Skidmarks				  skidmarks;
	
	public bool 					  useSpecialFX;
	
	public Material[]				  carSkin;
	
	/// <summary>
	/// AI targets: destination is the waypoint being driven to and destinationPoint a random spot
	/// across it; destinationCheckpoint is the player's next required checkpoint.
	/// </summary>
	public GameObject				  destination;
	public GameObject				  lastDestination;
	public Vector3					  destinationPoint;
	public GameObject				  destinationCheckpoint;
	public float					  speedLimiter;
	public Vector3					  direction;
	
	

	public GUIText					  debugGui;
	

	
	/// <summary>
	/// lapTime holds the time the current lap began; lapWaypoint counts checkpoints passed since
	/// the start waypoint.
	/// </summary>
	public float					  lapTime = 0;
	public int						  lap = 0;
	public int						  lapWaypoint = 0;
	public float					  lapDistanceToCheckpoint;
	/// <summary>
	/// Ranking score built in Update and raised once at the finish by CheckLapStatus.
	/// </summary>
	public float					  lapPointsCompare = 0;
	public int						  ranking;
	public bool						  raceFinished;
	public bool						  raceStarted;
	public bool						  resetCarEnabled;
	public GameObject				  bodyGraphicsObject;
	public GameObject				  currentTriggerWaypoint;
	
	/// <summary>
	/// One lap duration per completed lap, appended in CheckLapStatus.
	/// </summary>
	public UnityScript.Lang.Array     lapTimes;
	
	public string					  playerName;
	public int 						  unlockPrice = 20000;
	
	/// <summary>
	/// airtime sums seconds while all four wheels are off the ground; airtimeBlocked replaces the
	/// payout with a message, and airtimeNoCalculationTime suppresses payouts until that time.
	/// </summary>
	public float					  airtime;
	public bool						  allWheelsAirtime;
	private int 					  airtimeCounter;
	public float 					  airtimeNoCalculationTime;
	public bool						  airtimeBlocked;
	
	
	// In air balancing
	public float					  airtimeBalanceStart;
	/// <summary>
	/// Balancing torque starts this long after a jump is recognised, through airtimeBalanceStart.
	/// </summary>
	private	float					  minTimePassedToBalance = 0.2f;
	private	float					  inAirBalance;
	/// <summary>
	/// Copied from GameManager in UpdateInAirControlStatus; the first enables in-air torque, the
	/// second the HUD hint fades.
	/// </summary>
	private	bool					  inAirControlControlAllowed = false;
	private	bool					  inAirControlHelpAllowed = false;
	
	public	GameObject[]			  dustEmitterGO;
	public	Transform[]				  dustEmitterTransform;
	public	ParticleEmitter[]		  dustEmitter;
	
	/// <summary>
	/// Fixed at 5 here; it scales the dust emission rates and their cap of 251.
	/// </summary>
	private	int						  graphicsQualitySettings = 5;
	
	
	public	int						  myCarPrefabIndex;
	
	
	/// <summary>
	/// Multiplies vertical input for in-air pitch torque; -1 inverts it.
	/// </summary>
	public	int						  inAirYAxis = -1;
	
	
	public bool 					  firstCheckpointPassed = false;
	
	public float					  aiSpeedModifier;

	public InputManager				  inputManager;

	// Use this for initialization
	public virtual void Start () {
		// Looked up once; on non-editor builds Update reads steering and throttle from it.
		inputManager = (InputManager)FindObjectOfType(typeof(InputManager));
		
		// Handle wheel settings
		float sideForce = 20;
		// Defaults shared by every wheel; only the radius varies by category.
		float wheelRadius = 0.31f;
		float suspensionDamp = 17f;
		

		
		
		switch (carCategory) {
			case CarCategory.Monster_Trucks:
				wheelRadius = 0.31f;
				break;
			case CarCategory.Rat_Buggies:
				wheelRadius = 0.21f;
				break;
			case CarCategory.Heavy_Trucks:
				wheelRadius = 0.31f;
				break;
		}
		
		// Assumes wheels and wheelGraphics have at least four entries.
		for (var i = 0; i < 4; i++) {
			wheels[i].car = this;
			wheels[i].sidewaysFriction = sideForce;
			wheels[i].wheelRadius = wheelRadius;
			wheels[i].suspensionDamp = suspensionDamp;
			wheels[i].suspensionForce = suspensionForce;
			wheelGraphics[i].renderer.receiveShadows = false;
		}

		// Relies on the order of AudioSource components on the object: index 0 engine, 1 crash, 2
		// engine start; fewer than three throws.
		Component[] carSounds = gameObject.GetComponents(typeof(AudioSource)); 
		crashSound = (AudioSource)carSounds[1];
		engineSound = (AudioSource)carSounds[0];
		// Kept silent until FadeInEngineSound ramps it up.
		engineSound.volume = 0;
		engineStartSound = (AudioSource)carSounds[2];
		
		//Get the global skidmark controller object:
		skidmarks = (Skidmarks)FindObjectOfType(typeof(Skidmarks));

		useSpecialFX = GameManager.GetInstance().UseSpecialFX();

		
		// Dust emitters exist only with special effects on; Update touches them only under the
		// same flag.
		if (useSpecialFX) {
			// create dust particle emitter for the 2 rear wheels and attach them to the car
			dustEmitterGO = new GameObject[2];
			dustEmitterGO[0] = (GameObject)Instantiate(GameManager.GetInstance().dustEmitterPrefab, Vector3.zero, Quaternion.identity);
			dustEmitterGO[1] = (GameObject)Instantiate(GameManager.GetInstance().dustEmitterPrefab, Vector3.zero, Quaternion.identity);
			// Parented to the car so they travel with it; Update moves them to the rear wheels'
			// contact points.
			dustEmitterGO[0].transform.parent = dustEmitterGO[1].transform.parent = transform;
			
			// get emitter and transform references for easier and faster access
			dustEmitter = new ParticleEmitter[2];
			dustEmitter[0] = (ParticleEmitter)dustEmitterGO[0].GetComponent(typeof(ParticleEmitter));
			dustEmitter[1] = (ParticleEmitter)dustEmitterGO[1].GetComponent(typeof(ParticleEmitter));
			dustEmitterTransform = new Transform[2];
			dustEmitterTransform[0] = dustEmitterGO[0].transform;
			dustEmitterTransform[1] = dustEmitterGO[1].transform;
			
			// With factor 3, particles live from 4 × 0.14 = 0.56 to 4 × 0.19 = 0.76 seconds.
			int factor = 3;
			dustEmitter[0].minEnergy 
			= dustEmitter[1].minEnergy 
			= (1 + factor) * 0.14f;
			dustEmitter[0].maxEnergy 
			= dustEmitter[1].maxEnergy 
			= (1 + factor) * 0.19f;
		}

		// Every car starts as a non-AI, non-manual car with no laps; SetAICar or SetManualInput
		// assign its role.
		aiCar = false;
		lap = 0;
		lapWaypoint = 0;
		lapPointsCompare = 0;
		raceFinished = false;
		resetCarEnabled = false;
		manualInput = inputEnabled = false;
		// Landings in the first two seconds earn no airtime cash.
		airtimeNoCalculationTime = Time.time + 2f;
		airtimeBlocked = false;
		
		// Make car engines sound slightly different from each other
		engineBasePitchHeight = Random.Range(0.6f, 0.7f);
		
		StartCoroutine(FadeInEngineSound());
		
		// Create list for all lapTimes.
		lapTimes = new UnityScript.Lang.Array();
		
		
		UpdateInAirControlStatus();
		
		// Set center of mass
		rigidbody.centerOfMass = centerOfMass;
		
		
		aiSpeedModifier = 1;
	}
	
	/// <summary>
	/// Freezes the car 1.5 seconds after being started as a coroutine; StartRace makes it
	/// non-kinematic again.
	/// </summary>
	public virtual IEnumerator LockRigidbody() {
		yield return new WaitForSeconds (1.5f);
		rigidbody.isKinematic = true;
	}
	
	
	public virtual void UpdateInAirControlStatus() {
		inAirControlControlAllowed = GameManager.GetInstance().inAirControlControlAllowed;
		inAirControlHelpAllowed = GameManager.GetInstance().inAirControlHelpAllowed;
	}
	
	
	
    public virtual void Update() {

		if (manualInput) {
			// In the editor, keyboard axes drive the car; elsewhere InputManager's steering.x and
			// acceleration.y are used without the inputEnabled check.
			if (Application.isEditor) {
				
				// Keyboard input
				steeringInput = Input.GetAxis("Horizontal");
				
				if (inputEnabled) {
					motorInput = Input.GetAxis ("Vertical");
					// ResetCar still refuses the reset until resetCarEnabled is set.
					if (Input.GetButtonDown("Reset")) ResetCar();
					if (Input.GetButton("Handbrake")) Handbrake(true); else {Handbrake(false);}
				}
				
			} else {
				// Accelerators Input
	            
				steeringInput = inputManager.steering.x;
				motorInput = inputManager.acceleration.y;
				
			}
		}
		
		// Lap 2, waypoint 5 and 30 units from the checkpoint give 20000 + 500 + 970 = 21470. The
		// score stops updating after the finish so the bonus added there stays.
		if (destinationCheckpoint) lapDistanceToCheckpoint = (Vector3.Distance(destinationCheckpoint.transform.position, transform.position));
		if (raceFinished == false) lapPointsCompare = (10000f*lap) + (100f*lapWaypoint) + (1000f - lapDistanceToCheckpoint); // Lap & waypoint % completion.
		
		
		speed = Vector3.Dot(rigidbody.velocity, transform.forward);



		// handle skid marks 
		
		if (useSpecialFX == true) {
			// Skid mark intensity is |sideSlip| / 10, so a side slip of 0.5 gives 0.05.
			float slipAllowance = 10f;
			// set skidmarker position and orientation if wheel is slipping.
			float minSideSlipToRender = 0.2f;
			
			for (var i = 0; i < 4; i++) {
				wheels[i].car = this;
				// Only grounded wheels with sideSlip above 0.2 leave marks; the returned index is
				// passed back on the next frame, and -1 is stored otherwise.
				if ((wheels[i].sideSlip > minSideSlipToRender) && (wheels[i].isGrounded))
					wheels[i].lastSkidMark = skidmarks.AddSkidMark (wheels[i].hit.point, wheels[i].hit.normal, Mathf.Abs(wheels[i].sideSlip) / slipAllowance, wheels[i].lastSkidMark);
				else
					wheels[i].lastSkidMark = -1;
			}
		}
		
		
		// Handle dust effect for the rear wheels
		if (useSpecialFX == true) {
			// v selects a rear emitter, and v + 2 the matching rear wheel.
			for (var v = 0; v < 2; v++) {
				// set emitter position and orientation. 
				if (wheels[v+2].isGrounded && wheels[v+2].hitLayer == 12) {
					dustEmitterTransform[v].position = wheels[v+2].hit.point;
					// With graphicsQualitySettings 5, minEmission is forwardSlip × 51 + sideSlip ×
					// speed × 4 and maxEmission forwardSlip × 76 + sideSlip × speed × 13.5, both
					// clamped to 0..251.
					dustEmitter[v].minEmission = Mathf.Clamp(	wheels[v+2].forwardSlip * (1 + graphicsQualitySettings * 10) 
															+ 	wheels[v+2].sideSlip * speed * (1 + graphicsQualitySettings * 0.6f), 
															0, 
															(1 + graphicsQualitySettings * 50));
					dustEmitter[v].maxEmission = Mathf.Clamp(wheels[v+2].forwardSlip * (1 + graphicsQualitySettings * 15) 
															+ wheels[v+2].sideSlip * (speed * (1 + graphicsQualitySettings * 2.5f)), 
															0, 
															(1 + graphicsQualitySettings * 50));
				} else {
				// Wheels in the air or on a hit layer other than 12 emit nothing.
				dustEmitter[v].minEmission = 0;
				dustEmitter[v].maxEmission = 0;
				}
			}
		}
		

		
		// Airtime Calculation Area
		if ((manualInput == true) && (raceStarted == true) && (raceFinished == false)) {
			// Counted only for the player during a running race.
			allWheelsAirtime = true;
			for (var t2 = 0; t2 < 4; t2++) {
				if (wheels[t2].isGrounded == true)
					allWheelsAirtime = false;
			}
			
			if (allWheelsAirtime == true) {				
				airtimeCounter ++;
				// airtimeCounter counts consecutive frames with all wheels airborne; time is
				// summed from the fourth frame on.
				if (airtimeCounter > 3) { // 4 frames off the ground to be acknowledged as "airborne"
					airtime += Time.deltaTime;
					// Equality fires once per jump, on the twelfth frame, since the counter keeps
					// rising.
					if (airtimeCounter == 12) {
						airtimeBalanceStart = Time.time + minTimePassedToBalance; // give it a short moment before balancing kicks in so no funny motions when landing.
						if (inAirControlHelpAllowed) HUDInAirControlsManager.GetInstance().FadeIn();
					}
				}
				
			} else {
				// Runs on landing; a counter of 0 means the car was already grounded last frame.
				if (airtimeCounter > 0) {
					airtimeCounter = 0;
					
					if (inAirControlHelpAllowed) HUDInAirControlsManager.GetInstance().FadeOut();
					
					// Airtime has ended.
					if ((airtime >= 0.3f) && (Time.time > airtimeNoCalculationTime)) {
						// Check if airtime is disallowed, 
						if (airtimeBlocked == true) {
							HUDMessageManager.GetInstance().AddMessage("No airtime, other drivers finished.", 1.4f);
						// Give airtime.
						} else {
							// Pays 1300 per second, truncated: 1.5 s of airtime pays 1950.
							int cash = (int)(airtime * 1300f);
							
							HUDMessageManager.GetInstance().AddMessage((Globals.FormatPrice(cash) + " for " 
								+ airtime.ToString("f2") + " sec. Airtime!"), 1.4f);
							HUDCashManager.GetInstance().AddAirtime(airtime);
							HUDCashManager.GetInstance().AddAirtimeCash(cash);
						}
						
						airtime = 0;

						
					} else {
						airtime = 0;
					}
				}
			}
		}
		
		
		
		// Stop cars that go out of track area.
		if (transform.position.y < -50) {
			// Falling below y = -50 resets the car, still subject to ResetCar's resetCarEnabled
			// gate for the player.
			ResetCar();
		}

		


	}

	// helper function to add force when engine is driven by wheels
	public virtual void AddForceOnMotor(float force) {
		// Divides by motorTorque, which FixedUpdate keeps at 1 or more while a drive flag is set.
		motorSpeed += force / motorTorque;
	}
	
	
	
	
	public virtual void OnCollisionEnter(Collision collision) {
		// The relative speed of the two bodies serves as crash force for cash, sound and sparks.
		float crashForce = collision.relativeVelocity.magnitude;
		
		// if racer collides to player car, add the crash points to the player.
		if ((manualInput == true) && (collision.gameObject.layer == 9)) { // Hit other racer
			// Assumes anything on layer 9 carries a Car component.
			Car carhit = (Car)collision.gameObject.GetComponent(typeof(Car));
			if (carhit.raceFinished == false) {
				// Pays 65 per unit of relative speed, floored: a 10-unit hit pays 650.
				int crashcash = (int)Mathf.Floor(crashForce*65);
				HUDCashManager.GetInstance().AddCrashCash(crashcash);
				HUDCrashCashMessageManager.GetInstance().AddCrashCash(crashcash);
			} else {
				HUDMessageManager.GetInstance().AddMessage("No crash cash awarded, the other driver\nhas already finished the race.", 1.2f);
			}
		}
		
		if (crashForce > 1.2f) {
			// At most one crash sound plays per 0.2 seconds.
			if (Time.time > nextAllowedCollisionTime) {
			 	crashSound.pitch = Random.Range(0.8f, 1.5f);
			 	// Volume is 0.1 + 0.05 × force: a force of 10 gives 0.6, and 18 or more reaches
			 	// the 1.0 cap.
			 	float collVol = (crashForce * 0.05f);
			 	crashSound.volume = Mathf.Clamp(0.1f + collVol, 0f, 1f);
			 	
			 	crashSound.Play();
			 	
			 	nextAllowedCollisionTime = Time.time + nextColIntervalTime;
			} 	 	
			
			// Particle sparks on non-walls enabled only.
	        if (collision.gameObject.layer != 11) {
	        	// One spark object per contact point, parented to the car.
	        	foreach (ContactPoint contact in collision.contacts) {
	            	if (null == particleCollisionSparks) Debug.LogError("WARNING Particle sparks NULL with car " + this.name);
					GameObject gO = (GameObject) Instantiate(particleCollisionSparks, contact.point, Quaternion.identity);
					gO.transform.parent = transform;
				}
			}
	    }
	}
	
	public virtual void SetManualInput(bool value) {
		manualInput = value;
	}
	
	public virtual bool GetManualInput() {
		return manualInput;
	}
	
	
	/// <summary>
	/// Only layer-8 triggers count, and re-entering the waypoint held in currentTriggerWaypoint is
	/// ignored, so each pass is counted once.
	/// </summary>
	public virtual void OnTriggerEnter(Collider other) {
		// Waypoint system.
		if ((other.gameObject.layer == 8) && (other.gameObject != currentTriggerWaypoint)) {
			currentTriggerWaypoint = other.gameObject;
			if (manualInput == true) {
				// Passing any waypoint lets the player reset again.
				resetCarEnabled = true;
				
				// The player only advances on the expected checkpoint; any other checkpoint gives
				// a warning.
				if (other.gameObject == destinationCheckpoint) {
					Waypoint wp = (Waypoint)destinationCheckpoint.GetComponent(typeof(Waypoint));
					CheckLapStatus(wp);
				} else {
					// Wrong checkpoint message
					Waypoint rp = (Waypoint)other.gameObject.GetComponent(typeof(Waypoint));
					if (rp.isCheckpoint == true) {
						HUDMessageManager.GetInstance().AddMessage("Wrong Checkpoint!", 1.2f);
						SoundManager.GetInstance().PlaySound(4);
					}
				}

			} else {
				// AI cars advance on their own destination waypoint and ignore the rest.
				if (other.gameObject == destination) {
					
					Waypoint wp2 = (Waypoint)destination.GetComponent(typeof(Waypoint));
					CheckLapStatus(wp2);

					lastDestination = destination;
					destination = WaypointManager.instance.GetNextWaypoint(destination);
					Waypoint wp3 = (Waypoint)destination.GetComponent(typeof(Waypoint));
					float dtCenter = wp3.driveThroughCenter;
					float dtWidth = wp3.driveThroughWidth;
					
					// The aim point is a random lateral offset across the next waypoint: with
					// center 2 and width 3, the local X offset is 2 + [-3, 3], so -1 to 5.
					destinationPoint = destination.transform.TransformPoint(Vector3.right * (dtCenter + Random.Range(-dtWidth, dtWidth)));
					GetspeedLimiterFromDestination();
				}
			}
		}
	
	}
	


	//
	// Check player race status (for checkpoint hits)
	public virtual void CheckLapStatus(Waypoint wp) {
		// Update Checkpoint direction arrow if player.
		if (manualInput == true) {
			// Player path: logs a setup error for non-checkpoints, but still moves the guide arrow
			// and blink plane to the next checkpoint.
			if (wp.isCheckpoint == false) {
				Debug.LogError("FATAL: Checkpoint (" + wp.name + ") is not a checkpoint!!! Wrong setup of the track detected!");
			}
			lastDestination = destinationCheckpoint;
			if (wp.nextCheckpoint) {
				destinationCheckpoint = wp.nextCheckpoint.gameObject;
				CheckpointArrow.GetInstance().SetPosition(destinationCheckpoint.transform.position, destinationCheckpoint.transform.rotation);
				CheckpointBlinkPlane.GetInstance().SetCheckpoint(destinationCheckpoint.transform, destinationCheckpoint.transform.localScale);
			}
			
			// Checkpoint sound for player car.
			SoundManager.GetInstance().PlaySound(5);
		}	
		
		// Shared by player and AI: sets the next checkpoint and counts progress.
		if (wp.isCheckpoint == true) {
		    if (wp.nextCheckpoint) destinationCheckpoint = wp.nextCheckpoint.gameObject;
			// Check for starting point also. If finishes here, +1 lap for driver
			if (wp.startWaypoint == true) {
				// A start-waypoint pass with no checkpoint counted since the last start, as at
				// race start, does not complete a lap.
				if (lapWaypoint != 0) { // finished at least one wp before?
					// get lap time (checkpoint #0 is where timer starts, each lap from 0 to 0 is one lap)
					
					if (raceFinished == false) {
						lap++;
						var tempTime = Time.time - lapTime;
						lapTimes.Add(tempTime);
						lapTime = Time.time;
						
						// Check if player has a new track lap record.
						if (manualInput == true) {
							var currentlap = Gui.GetInstance().GetCurrentTrackRecordTime();
							// A stored record of 0 counts as none, so the first completed lap
							// always sets one.
							if ((currentlap == 0) || (tempTime < currentlap)) {
								HUDMessageManager.GetInstance().AddMessage("New lap record: " 
									+ Gui.GetInstance().GetTimeStringFormatted(tempTime), 2.5f);
								
								Gui.GetInstance().StoreGameCenterLapTime(tempTime, GameManager.GetInstance().GetCurrentTrackGameCenterName());
								SoundManager.GetInstance().PlaySound(11);
								Gui.GetInstance().StoreNewLapRecord(tempTime);
								HUDCashManager.GetInstance().AddBestLapCash(3000);
							}
						}
					}
	           		// Finishing happens once, because raceFinished blocks both further laps and a
	           		// second finish.
	           		if (lap == GameManager.GetInstance().lapsToDrive && raceFinished == false) {
	           			raceFinished = true;
	           				// Add pseudo lap points to sort by ranking
							var raceLeft = (GameManager.GetInstance().GetTotalCarsInRace() - ranking) * 10000;
							// Finish bonus: with 6 cars and ranking 2, (6 - 2) × 10000 = 40000 is
							// added, so a smaller ranking value gives a higher score.
							lapPointsCompare += raceLeft;
						if (manualInput == true) {
							
							// remove guide arrow
							CheckpointArrow.GetInstance().SetPosition(new Vector3(0, -300, 0), Quaternion.identity);
							
							// turn off manual input
							manualInput = false;
							// After finishing, the player car releases the handbrake and hands
							// control to its AI component, which must be present.
							Handbrake(false);
							
							// stop car gracefully.
							AI ai = (AI)GetComponent(typeof(AI));
							ai.ResetAIStuckTime();
							
							
							ai.enabled = true;
							
							
							// call set or save player rank and end race.
							StartCoroutine(ai.EnableAI(false));
							
							// Cleared so the next waypoint trigger is not filtered out.
							currentTriggerWaypoint = null;
							
							StartCoroutine(GameManager.GetInstance().SetRaceFinished());

							CheckpointBlinkPlane.GetInstance().UnsetCar();
						} else {
							// Check if AI are finished... if so, set the CarActive to false to save processor load
							GameManager.GetInstance().CheckAllAICarsFinished();
						}
					}
				}
				// Reset at every start-waypoint pass, including ones that didn't count as a lap.
				lapWaypoint = 0;
			} else {
				lapWaypoint++;	// car is now more advanced in lap
			}
		}

	}

	//
    // Reset Car if where increases waypoint 0 - reset Car jump when falling from start
	//
	public virtual void ResetCar() {
		// The player can only reset after passing a waypoint or 1.3 seconds after the previous
		// reset; AI cars always reset.
		if ((manualInput == true) && (resetCarEnabled == false)) return;
		// CUP mode respawns at lastDestination; other modes use the object tagged Respawn.
		if (GameManager.GetInstance().raceMode == RaceMode.CUP) {
			GetspeedLimiterFromDestination();
			transform.position = lastDestination.transform.position;
			transform.rotation = lastDestination.transform.rotation;
			rigidbody.velocity = Vector3.zero;
			rigidbody.angularVelocity = Vector3.zero;
		} else {
			GameObject respawnObject = GameObject.FindWithTag("Respawn");
			transform.position = respawnObject.transform.position;
			transform.rotation = respawnObject.transform.rotation;
			rigidbody.velocity = Vector3.zero;
			rigidbody.angularVelocity = Vector3.zero;
		}
		
		if (manualInput == true) {
			// Marks the waypoint the car was placed on as already entered, so it isn't counted
			// again.
			currentTriggerWaypoint = lastDestination;
			// Gives 0.8 s without airtime payout so the drop after a reset earns nothing; left
			// alone when airtime is blocked.
			if (airtimeBlocked == false) airtimeNoCalculationTime = Time.time + 0.8f;
			resetCarEnabled = false;
			Invoke("EnableResetCar", 1.3f); // To prevent multiple collision checks, 1.3 seconds until next check.
		}
	}
	
	public virtual void Handbrake(bool brake){
		wheels[0].brake = wheels[1].brake = wheels[2].brake = wheels[3].brake = brake;
	}
	
	
	/// <summary>
	/// Coroutine form that enables resets after 5 seconds.
	/// </summary>
	public virtual IEnumerator DelayedEnableResetCar() {
		yield return new WaitForSeconds (5);
		resetCarEnabled = true;
	}
	
	public virtual void EnableResetCar() {
		resetCarEnabled = true;
	}
	

	

	//
	//FX effects
	//
	public virtual IEnumerator FadeInEngineSound() {
		// A random delay of up to 1.5 s staggers engine starts; the start sound plays, then the
		// loop ramps up 0.8 s later.
		yield return new WaitForSeconds (Random.Range(0, 1.5f));	// make all engine sound start in different frames
		engineStartSound.pitch = Random.Range(0.8f, 1.2f); // make sound slightly different
		engineStartSound.Play();
		yield return new WaitForSeconds (0.8f);
		
		var maxEngineVolume = 0.7f;
		
		switch (carCategory) {
			case CarCategory.Monster_Trucks:
				maxEngineVolume = 0.7f;
				break;
			case CarCategory.Rat_Buggies:
				maxEngineVolume = 0.7f;
				break;
			case CarCategory.Heavy_Trucks:
				maxEngineVolume = 1f;
				break;
		}

		// Rises 0.6 per second: reaching 0.7 takes about 1.17 seconds, and 1.0 about 1.67.
		while ((engineSound.volume < maxEngineVolume)) {
			engineSound.volume = engineSound.volume + Time.deltaTime * 0.6f;
			yield return null;
		}
		// Snaps the last step's overshoot back to the target.
		engineSound.volume = maxEngineVolume;
	}
	
	public virtual IEnumerator FadeOutEngineSound() {
		// Falls 0.5 per second, so full volume 1.0 fades out in 2 seconds.
		while (engineSound.volume > 0) {
			engineSound.volume = engineSound.volume - Time.deltaTime * 0.5f;
			yield return null;
		}
		engineSound.volume = 0f;
	}
	
	public virtual void MuteEngineSound() {
		engineSound.volume = 0;
	}
	

	//
	// Car
	//
	public virtual void SetSkin(int skin) {
        // skin must be a valid index into carSkin; the body and all four wheels share the
        // material.
        bodyGraphicsObject.renderer.material = carSkin[skin];
        
        for (var p = 0; p < 4; p++)
			wheelGraphics[p].renderer.material = carSkin[skin];
	}
	
	public virtual void SetNewMaterial(Material mat) {
		bodyGraphicsObject.renderer.material = mat;
        
        for (var p = 0; p < 4; p++)
			wheelGraphics[p].renderer.material = mat;
	}
	
	/// <summary>
	/// Turns the car over to its AI component, which must be on the same object.
	/// </summary>
	public virtual void SetAICar() {
		aiCar = true;
		manualInput = false;
		inputEnabled = false;
		AI ai = (AI)GetComponent(typeof(AI));
		ai.enabled = true;
		ai.aiEnabled = true;
	}
	public virtual void EnablePlayerCar() {
		inputEnabled = true;
	}
	
	
	//
	//Destination
	//
	public virtual void GetspeedLimiterFromDestination() {
		// destination must be set and carry a Waypoint.
		Waypoint wp = (Waypoint)destination.GetComponent(typeof(Waypoint));
		speedLimiter = wp.speedLimit;
	}
	
	//
	// WAYPOINT 0
	//
	public virtual void SetupStartWaypoint() {
		
		// Set destination always, ST + RR == Waypoint, CUP mode == lastDestination.
		// lastDestination will be updated by for ST and RR.
		destination = lastDestination = WaypointManager.instance.GetStartWaypoint();
		

		Waypoint wp = (Waypoint)destination.GetComponent(typeof(Waypoint));
		float dtWidth = wp.driveThroughWidth;

		// Find car forward ray first. If collides with start waypoint, change random direction.


        // FIRST TRY TO FIND START WAYPOINT WITH RAY CAST 
        
        Vector3 _direction = transform.TransformDirection(Vector3.forward);
		RaycastHit[] _hits = null;
		// Looks up to 140 units ahead for the start waypoint by name, compared case-insensitively;
		// if several hits match, the last one iterated supplies destinationPoint.
		_hits = Physics.RaycastAll(transform.position, transform.forward, 140);
		bool _rayReachedSafely = false;
		
		foreach (RaycastHit _hit in _hits) {
			if (string.Compare("Waypoint 0 - Start", _hit.collider.gameObject.name, true) == 0) {
				_rayReachedSafely = true;
				 destinationPoint = _hit.point;
			}
		}
		
			// IF RAYCAST FAILED, SELECT RANDOM POINT INSTEAD IN WAYPOINT
		if (_rayReachedSafely == false) {
			// Fallback: a random point across the start waypoint's width, without the
			// driveThroughCenter offset used for later waypoints.
			destinationPoint = destination.transform.TransformPoint(Vector3.right * Random.Range(-dtWidth, dtWidth));
		}
		
		
		
		
		GetspeedLimiterFromDestination();
		// The start waypoint is the first checkpoint; passing it with lapWaypoint 0 counts no lap.
		destinationCheckpoint = destination;
		
		if (manualInput == true) {
			CheckpointBlinkPlane.GetInstance().SetCheckpoint(destination.transform, destination.transform.localScale);
			CheckpointBlinkPlane.GetInstance().SetCar(this, transform);
		}
		

	}
	
	public virtual void StartRace() {
		lapTime = Time.time;
		raceStarted = true;
		rigidbody.isKinematic = false;
	}
	
	
	
	//
	// Update physics in a fixed timestep
	//
	public virtual void FixedUpdate() {		
		// In Air - Movement Control Section
		if ((inputEnabled == true) && (inAirControlControlAllowed == true) 
			&& (manualInput == true) && (allWheelsAirtime == true) 
			&& (Time.time > airtimeBalanceStart)) {

			
			// Pitch input comes from the vertical axis in the editor or InputManager's
			// acceleration.y elsewhere, times inAirYAxis.
			if (Application.isEditor) inAirBalance = inAirYAxis * Input.GetAxis ("Vertical");
			else inAirBalance = inAirYAxis * inputManager.acceleration.y;
			
			// Full input gives 5 units of pitch torque; steering adds yaw of 3 and opposite roll
			// of 1.5.
			rigidbody.AddRelativeTorque(Vector3.right * 5 * inAirBalance); // includes up and down movement.
			
			rigidbody.AddRelativeTorque(Vector3.up * 3 * steeringInput); // Let space whale up and down also while inAir
			rigidbody.AddRelativeTorque(Vector3.forward * 1.5f * -steeringInput);
		}
		
		if (frontWheelSteering) {
			// Wheel yaw uses the direction (s, 0, 1 - |s|) with s = steeringInput × steeringAngle
			// / 90: full input at 45 degrees gives (0.5, 0, 0.5), a 45-degree turn.
			wheelTransforms[0].localRotation = wheelTransforms[1].localRotation = 
			Quaternion.LookRotation(new Vector3(steeringInput * (steeringAngle/90), 0, 1 - 1 * Mathf.Abs(steeringInput * (steeringAngle/90))));
		} 
		if (rearWheelSteering) {
			// Rear wheels use the negated offset.
			wheelTransforms[2].localRotation = wheelTransforms[3].localRotation = 
			Quaternion.LookRotation(new Vector3(-steeringInput * (steeringAngle/90), 0, 1 - 1 * Mathf.Abs(steeringInput * (steeringAngle/90))));
		} 

		
		if (frontWheelDrive || rearWheelDrive) { 
				
				// Torque falls from 1.5 (45/30) to about 1.17 (35/30) as motorSpeed nears
				// maxMotorSpeed, times |motorInput|; at half speed and half throttle it is 0.67,
				// raised to the floor of 1.
				motorTorque = Mathf.Lerp((maxTorque/30), (minTorque/30), (motorSpeed/maxMotorSpeed)) * Mathf.Abs(motorInput);
				// The floor keeps the divisions by motorTorque finite.
				if (motorTorque < 1) motorTorque = 1;
				
				
				
				
				// Acceleration shrinks linearly from 80 at rest to 0 at maxMotorSpeed; Mathf.Lerp
				// clamps, so above that speed it stays 0.
				motorAccel = Mathf.Lerp(maxAcceleration, 0, (motorSpeed/maxMotorSpeed));   
				

				
				steeringAngle = Mathf.Lerp(maxSteeringAngle, minSteeringAngle, rigidbody.velocity.magnitude / highSpeed);
	
				// motorSpeed integrates acceleration, is copied to the driven wheels, then loses
				// motorDrag / motorTorque of itself per second.
				motorSpeed += motorInput*motorAccel/motorMass * Time.fixedDeltaTime;
				if (frontWheelDrive) wheels[0].speed = wheels[1].speed = motorSpeed;
				if (rearWheelDrive) wheels[2].speed = wheels[3].speed = motorSpeed;
				motorSpeed += -motorSpeed*motorDrag/motorTorque * Time.fixedDeltaTime;				


		}
		

		
		
		// Equals speed magnitude × 0.03; at 20 units/s the pitch is base + 0.6 × 1.9 = base +
		// 1.14.
		soundRPM = (rigidbody.velocity.magnitude)*-30 *-1*0.001f;

		
		audio.pitch = engineBasePitchHeight + (soundRPM*1.9f);
	}
	


	// Apply settings to center rigidbody
	public virtual void Main () {
		
		// Sets the rigidbody's center of mass and marks the wheel pairs named by the drive flags
		// as driven.
		rigidbody.centerOfMass = centerOfMass;
		if (frontWheelDrive) wheels[0].driven = wheels[1].driven = true;
		if (rearWheelDrive) wheels[2].driven = wheels[3].driven = true;
	}
}
