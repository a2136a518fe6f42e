// Jobs 16 to 18: driving input, wheels and effects, cameras; with the skid mark rules.
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Each test builds its own Game, and disposing it fails the test if any script logged a System
/// exception. So these checks also require a run free of script errors.
/// </summary>
public class DrivingTests
{
    [Fact]
    public void Job16_Driving_TiltPedalsResetBalanceAndInputMethods()
    {
        using var game = new Game();
        // The race is already under way when this returns, so the inputs set below reach the car
        // on the next frames.
        Car player = Game.StartCupRace();
        // A tilt of 0.5 is expected to give a steering input of 0.7. A stationary touch far to the
        // right at x 1000 is read as full throttle, 1.
        Input.acceleration = new Vector3(0.5f, 0, 0);
        Input.touches = new[] { new Touch(new Vector2(1000, 10), TouchPhase.Stationary) };
        Game.Wait(0.2f);
        Assert.Equal(0.7f, player.steeringInput, 3);
        Assert.Equal(1f, player.motorInput);
        Assert.True(player.motorSpeed > 0);
        Assert.True(player.wheels[0].speed > 0);
        // A turning wheel shows up as a changed rotation of its graphic transform.
        Assert.NotEqual(Quaternion.identity.y, player.wheelTransforms[0].localRotation.y);
        // A moving touch at the far left, x 10, gives a motor input of -1.
        Input.touches = new[] { new Touch(new Vector2(10, 10), TouchPhase.Moved) };
        Game.Wait(0.04f);
        Assert.Equal(-1f, player.motorInput);
        // Clearing the touches keeps this touch from acting on the frames that follow.
        Input.touches = new Touch[0];

        // Passing the start waypoint gives the reset a place to return to. The car is then put far
        // away, and ResetCar moves it exactly onto that waypoint.
        Game.Pass("Waypoint 0 - Start");
        player.transform.position = new Vector3(50, 2, 50);
        Game.Tap("GameManager", "ResetCar");
        Assert.Equal(Game.Find("Waypoint 0 - Start").transform.position, player.transform.position);
        // This second reset runs for only 0.1 s. At that point the reset flag must read false.
        Game.Tap("GameManager", "ResetCar", null, 0.1f);
        Assert.False(player.resetCarEnabled);

        // Lifting the car 60 units puts it in the air, and after half a second the in-air controls
        // label must be shown.
        player.transform.position = new Vector3(50, 60, 50);
        Game.Wait(0.5f);
        Assert.True(Game.Get<UILabel>("InAirControls").enabled);

        InputManager input = InputManager.GetInstance();
        // One tap switches to cursor keys and stores 2 under "inputMethod". Four more calls, five
        // in all, come back to "Accelerometer".
        Game.Tap("InputManager", "ToggleInputMethod");
        Assert.Equal(InputMethod.CURSOR_KEYS, input.inputMethod);
        Assert.Equal("Cursor Keys", input.GetInputMethod());
        Assert.Equal(2, PlayerPrefs.GetInt("inputMethod"));
        for (int i = 0; i < 4; i++) input.ToggleInputMethod();
        Assert.Equal("Accelerometer", input.GetInputMethod());
    }

    [Fact]
    public void Job16_Driving_TheEditorsKeyboardPath()
    {
        using var game = new Game();
        Car player = Game.StartCupRace();
        // With isEditor set, the car reads the named axes and buttons instead of tilt and touches.
        // It takes the axis values unchanged: -0.5 and 0.8.
        Application.isEditor = true;
        Input.SetAxis("Horizontal", -0.5f);
        Input.SetAxis("Vertical", 0.8f);
        Input.Press("Handbrake");
        Game.Wait(0.1f);
        Assert.Equal(-0.5f, player.steeringInput);
        Assert.Equal(0.8f, player.motorInput);
        Assert.True(player.wheels.All(w => w.brake));
        // Releasing the handbrake frees every wheel within one short wait. Pressing Action Camera
        // sets the smooth follow camera's flag.
        Input.Release("Handbrake");
        Input.Press("Action Camera");
        Game.Wait(0.04f);
        Assert.False(player.wheels.Any(w => w.brake));
        Assert.True(Game.GM.smoothFollow.actionCamButton);
    }

    [Fact]
    public void Job17_WheelsAndEffects_GroundSlipDustSkidmarksEngineAndCrash()
    {
        using var game = new Game();
        Car player = Game.StartCupRace();
        // This is wheel 2 on the start grid. Its hit layer, ray hit distance and graphic height
        // fix exactly where the ground check finds the track.
        Wheel wheel = player.wheels[2];
        Assert.True(wheel.isGrounded);
        Assert.Equal(12, wheel.hitLayer);
        Assert.Equal(0.4f, wheel.hit.distance, 3);
        Assert.Equal(1.31f, wheel.transform.FindChild("Graphic").position.y, 3);
        Assert.Equal(0.7f, player.engineSound.volume, 3);

        // A diagonal velocity of (5,0,5) makes the wheel slide sideways. Within 0.2 s that slide
        // has to drive the dust emission and the skidmark mesh, and raise the engine pitch 0.4 to
        // 0.41 above its base.
        player.rigidbody.velocity = new Vector3(5, 0, 5);
        Game.Wait(0.2f);
        Assert.True(wheel.sideSlip > 0.2f);
        Assert.True(player.dustEmitter[0].maxEmission > 0);
        Assert.NotEmpty(Game.Get<MeshFilter>("Skidmarks").mesh.vertices);
        Assert.InRange(player.audio.pitch - player.engineBasePitchHeight, 0.4f, 0.41f);

        var wall = new GameObject("Wall");
        var contact = new ContactPoint { point = player.transform.position };
        // A hit with 5 units of relative velocity gives a crash volume of 0.35. Because a contact
        // point is given, it also puts a sparks clone under the car.
        Game.Tap("Player", "OnCollisionEnter", new Collision { gameObject = wall, relativeVelocity = new Vector3(0, 0, 5), contacts = new[] { contact } }, 0.1f);
        Assert.Equal(1, player.crashSound.PlayCount);
        Assert.Equal(0.35f, player.crashSound.volume, 3);
        Assert.NotNull(player.transform.FindChild("Collision Sparks(Clone)"));
        // A crash 0.1 s after the first plays no sound, while the third, 0.2 s after the first,
        // does. Neither of these has contacts, so the sound does not depend on them.
        Game.Tap("Player", "OnCollisionEnter", new Collision { gameObject = wall, relativeVelocity = new Vector3(0, 0, 5) }, 0.1f);
        Assert.Equal(1, player.crashSound.PlayCount);
        Game.Tap("Player", "OnCollisionEnter", new Collision { gameObject = wall, relativeVelocity = new Vector3(0, 0, 5) }, 0.1f);
        Assert.Equal(2, player.crashSound.PlayCount);
    }

    [Fact]
    public void Skidmarks_LinkSectionsClampIntensityAndReuseTheRing()
    {
        using var game = new Game();
        Skidmarks marks = Game.Get<Skidmarks>("Skidmarks");
        // A last index of -1 starts a new strip. Passing the returned index links the next section
        // to it, and indices come out consecutive.
        int first = marks.AddSkidMark(new Vector3(0, 0, 0), Vector3.up, 0.5f, -1);
        int second = marks.AddSkidMark(new Vector3(0, 0, 2), Vector3.up, 1.5f, first);
        Assert.Equal(first + 1, second);
        // The mesh is built during a frame, so one short wait comes before reading it.
        Game.Wait(0.02f);
        Mesh mesh = Game.Get<MeshFilter>("Skidmarks").mesh;
        // Two linked sections make one quad: 4 vertices and 2 triangles, which is 6 indices.
        Assert.Equal(4, mesh.vertices.Length);
        float half = marks.markWidth / 2;
        // Each section adds two vertices, half the mark width to either side, raised 0.02 above
        // the given point.
        Assert.Equal(new Vector3(-half, 0.02f, 0), mesh.vertices[0]);
        Assert.Equal(new Vector3(half, 0.02f, 2), mesh.vertices[3]);
        // Intensity becomes vertex alpha: 0.5 stays 0.5, and 1.5 is clamped to 1.
        Assert.Equal(new[] { 0.5f, 0.5f, 1f, 1f }, mesh.colors.Select(c => c.a));
        Assert.Equal(6, mesh.triangles.Length);
        int last = second;
        // This fills the remaining slots, so maxMarks marks are in use and the next mark wraps
        // back to index 0.
        for (int i = 2; i < marks.maxMarks; i++) last = marks.AddSkidMark(new Vector3(0, 0, i * 2), Vector3.up, 0.5f, last);
        Assert.Equal(0, marks.AddSkidMark(Vector3.zero, Vector3.up, 0.5f, -1));
    }

    [Fact]
    public void Job18_Cameras_FollowTheCarPointTheArrowAndShake()
    {
        using var game = new Game();
        Car player = Game.StartCupRace();
        Transform cam = Camera.main.transform;
        Vector3 target = Game.GM.cameraTargetPoint.transform.position;
        // The camera target sits 0.3 above the car. The camera trails it by about 4 in z and 1 in
        // height, looking forward.
        Assert.Equal(target, player.transform.position + new Vector3(0, 0.3f, 0));
        Assert.InRange(target.z - cam.position.z, 3.9f, 4.1f);
        Assert.Equal(1f + target.y, cam.position.y, 1);
        Assert.True(Vector3.Dot(cam.forward, Vector3.forward) > 0.9f);

        CameraManager rig = CameraManager.GetInstance();
        // The arrow root keeps its original x.
        Assert.Equal(rig.arrowOriginalPos.x, rig.directionArrowRootTransform.position.x, 1);
        // The arrow must point along the vector from the destination checkpoint to the car, with y
        // forced to -1. The offscreen arrow shares its local yaw.
        Vector3 look = player.transform.position - player.destinationCheckpoint.transform.position;
        look.y = -1;
        Assert.True(Vector3.Dot(rig.camDirectionArrow.transform.forward, look.normalized) > 0.99f);
        Assert.Equal(rig.camDirectionArrow.transform.localRotation.y, rig.offscreenDirectionArrow.transform.localRotation.y, 4);

        Transform follow = Game.GM.smoothFollow.transform;
        // This shakes for 0.5 s while the car jumps 10 forward. At 0.4 s the camera is offset
        // locally but still within 0.5 of the follow point, which is back to about 4 behind the
        // target. One second later the shake is over and the camera sits on the follow point.
        rig.Shake(0.5f);
        player.transform.position += new Vector3(0, 0, 10);
        Game.Wait(0.4f);
        Assert.NotEqual(Vector3.zero, cam.localPosition);
        Assert.InRange(Vector3.Distance(cam.position, follow.position), 0f, 0.5f);
        Assert.InRange(Game.GM.cameraTargetPoint.transform.position.z - follow.position.z, 3.9f, 4.1f);
        Game.Wait(1f);
        Assert.Equal(follow.position, cam.position);

        // After 3 s with the action camera on, the camera is more than 5 ahead of the car.
        Game.GM.smoothFollow.actionCamButton = true;
        Game.Wait(3f);
        Assert.True(cam.position.z > player.transform.position.z + 5);

        // SetPosition moves the rig's own transform.
        rig.SetPosition(new Vector3(1, 2, 3));
        Assert.Equal(new Vector3(1, 2, 3), rig.transform.position);
    }

    [Fact]
    public void Job18_Cameras_ChaseLookAtBlinkAndFollow()
    {
        using var game = new Game();
        Car player = Game.StartCupRace();
        var chase = (ChaseCamera)new GameObject("Chase").AddComponent(typeof(ChaseCamera));
        chase.target = player.transform;
        // A smoothMove of 50 puts the chase camera exactly at the offset within 0.1 s.
        chase.offsetPosition = new Vector3(0, 2, -5);
        chase.smoothMove = 50;
        Game.Wait(0.1f);
        Assert.Equal(player.transform.position + new Vector3(0, 2, -5), chase.transform.position);
        // The Action Camera button moves the chase camera to 7 in front of the car in z.
        Input.Press("Action Camera");
        Game.Wait(0.1f);
        Assert.Equal(player.transform.position.z + 7, chase.transform.position.z, 3);

        // Ranking numbers turn to face the main camera.
        Transform number = Game.GM.rankingNumbers[1].transform;
        Assert.True(Vector3.Dot(number.forward, (Camera.main.transform.position - number.position).normalized) > 0.99f);
        // Blink plane alpha is 0 within 5 units and full from 20 units. At 12.5 units it is
        // (12.5-5)/15 = 0.5.
        float distance = Vector3.Distance(Game.Find("CheckpointBlinkPlane").transform.position, player.transform.position);
        Assert.Equal(Mathf.Clamp01((distance - 5) / 15), Game.Get<Renderer>("CheckpointBlinkPlane").material.color.a, 3);

        // FollowTransform copies position and, with faceForward, direction. A 90 degree yaw turns
        // its forward to world right.
        var follower = (FollowTransform)new GameObject("Follower").AddComponent(typeof(FollowTransform));
        follower.targetTransform = player.transform;
        follower.faceForward = true;
        player.transform.rotation = Quaternion.Euler(0, 90, 0);
        Game.Wait(0.04f);
        Assert.Equal(player.transform.position, follower.transform.position);
        Assert.Equal(1f, Vector3.Dot(follower.transform.forward, Vector3.right), 3);
    }
}
