/*
 * Saves and loads track layouts as text. Saving writes one line per object carrying one of the
 * prop tags: the tag with a colon, then position, rotation and scale separated by asterisks, with
 * waypoints adding their own data. The text is stored in the track database, either per cup and
 * track or as the freedrive track. Loading splits the text back into lines, creates the matching
 * prefab under grouping parents and moves the existing Respawn object. For race tracks it then
 * links the waypoints into a loop ordered by waypointNumber and builds gate models at each
 * checkpoint. PurgeTrack removes what loading creates, so the usual order is purge, then load.
 */
using UnityEngine;
using System.Globalization;

// Handles all the loading/saving functionality, auto setup and purging of tracks
// Is also the central communication point for TrackEditor code

[System.Serializable]
public class TrackManager : MonoBehaviour
{
    /// <summary>
    /// Filled by GetInstance on first use and cleared in OnApplicationQuit.
    /// </summary>
    [System.NonSerialized]
    static TrackManager instance;

    // track data storage of races
    public TrackDatabase trackDatabase;

    // props for track building, done in inspector
	// 0: Waypoints,    1: Sideways    2: Wall Ramp right    3: Way Ramp left    4: signal
	// 5: direction plane
    public GameObject[] propPrefabs;	 
    // Special prefabs used for auto setup
	public GameObject[] polePrefabs;	
    // Special materials used for auto setup
	public Material[] materials;

    // track data version info
    [System.NonSerialized]
    static string LINE_SEP = "\n";
    /// <summary>
    /// Parsing splits on only the first character of LINE_SEP and VALUE_SEP, so both must stay
    /// single characters for saved text to be read back.
    /// </summary>
    [System.NonSerialized]
    static string VALUE_SEP = "*";

    // tags of objects to save in tracks
    [System.NonSerialized]
    public static string[] propsTags = new string[] {
        "Waypoint", "Sideway Block", "Respawn", "Ramp 1", "Ramp 2", "Ramp 3", "Direction Hint Plane"
    };

    // quick way to find other track objects not saved in tracks
    // removes all objects with these tags from the scene
    public virtual void PurgeTrack()
    {
        // Waypoints are destroyed immediately even at runtime, along with their "_Waypoints"
        // parent, while everything else goes through SmartDestroy.
        GameObject[] waypoints = GameObject.FindGameObjectsWithTag("Waypoint");
        foreach (GameObject waypoint in waypoints)
        {
            Object.DestroyImmediate(waypoint);
        }
        Object.DestroyImmediate(GameObject.Find("_Waypoints"));

        // Checkpoint Pole objects are the gate roots built by AutoSetupWaypointPoles; destroying a
        // root takes its pole models with it.
        GameObject[] checkpoints = GameObject.FindGameObjectsWithTag("Checkpoint Pole");
        foreach (GameObject checkpoint in checkpoints)
        {
            SmartDestroy(checkpoint);
        }

        GameObject[] props;
        foreach (string tag in propsTags)
        {
            props = GameObject.FindGameObjectsWithTag(tag);
            foreach (GameObject prop in props)
            {
                // The Respawn object is kept because LoadTrackInternal only repositions an
                // existing one and never creates it.
                if (prop.tag != "Respawn")
                    SmartDestroy(prop);
            }
        }

        // Removes, by name, the grouping parents that LoadTrackInternal creates.
        SmartDestroy(GameObject.Find("_Track Sideways Blocks"));
        SmartDestroy(GameObject.Find("_Other Track Props"));
        SmartDestroy(GameObject.Find("_None-Combine Track Props"));
    }

    // loads up freedrive connected track and spawns it into the world space
    public virtual void LoadFreedriveTrack()
    {
        // Freedrive tracks skip waypoint linking and gate building (see LoadTrackInternal).
        LoadTrackInternal(trackDatabase.freedriveTrack, true);
    }

    public virtual void LoadTrack(int cup, int track)
    {
        // cup and track index straight into the database arrays, so out-of-range values throw.
        string data = trackDatabase.cupRaces[cup].cupTracks[track].trackData;
        LoadTrackInternal(data, false);
    }

    public virtual float GetAISpeedModifier(int cup)
    {
        // One multiplier per cup, shared by all of its tracks.
        return trackDatabase.cupRaces[cup].aiSpeedModifier;	// race dependent
    }
    
    // process a track data string and load objects into scene
    // data param contains the string representation of the track byte data to load
    // freedrive: if true this loads up a track for freedrive
    public virtual void LoadTrackInternal(string data, bool freedrive)
    {
        // make empty game objects used for hierarchy
        GameObject tmpWaypoints = new GameObject("_Waypoints");
        // Sideways blocks, ramps and direction hint planes each get a parent; only the sideways
        // and other-prop parents receive CombineChildren later.
        GameObject tmpSideBlocks = new GameObject("_Track Sideways Blocks");
		GameObject tmpOtherTrackProps = new GameObject("_Other Track Props");		
		GameObject tmpNonCombProps = new GameObject("_None-Combine Track Props");	


        // parse our track data string
        string[] lines = data.Split(LINE_SEP[0]);
        // for each data line aka prop
        for(int j = 0; j < lines.Length; j++)
        {
            // Each line is a tag prefix such as "Waypoint:" (9 characters, hence Substring(9))
            // followed by asterisk-separated values. Parts 0-2 are position and 3-6 are quaternion
            // x, y, z, w. Lines matching no prefix, including the empty one after the final
            // newline, are ignored.
            if (lines[j].StartsWith("Waypoint:"))
            {
                // get data string of this prop removing the type indicator
                data = lines[j].Substring(9, lines[j].Length - 9);
                // split all the values delimited by separator
                string[] parts = data.Split(VALUE_SEP[0]);

                // Waypoints
                GameObject tmp = (GameObject)Instantiate(propPrefabs[0], GetVectorFromString(parts[0], parts[1], parts[2]), GetQuaternionFromString(parts[3], parts[4], parts[5], parts[6]));
                // Parts 7-9 are scale; parts[10] is the text Waypoint.GetData wrote after the last
                // separator, up to any further asterisk.
                tmp.transform.localScale = GetVectorFromString(parts[7], parts[8], parts[9]);
                tmp.transform.parent = tmpWaypoints.transform;
                // Loaded waypoint markers are invisible, though AutoSetupWaypoints still assigns
                // them materials.
                tmp.renderer.enabled = false;

                // The waypoint prefab must carry a Waypoint component, otherwise SetData is called
                // on null and throws.
                Waypoint waypoint = (Waypoint)tmp.GetComponent(typeof(Waypoint));
                waypoint.SetData(parts[10]);
                waypoint.ProcessData();
            }
            else if (lines[j].StartsWith("Sideway Block:"))
                ProcessProp("Sideway Block:", 1, lines[j], tmpSideBlocks);
            else if (lines[j].StartsWith("Ramp 1:"))
                ProcessProp("Ramp 1:", 2, lines[j], tmpOtherTrackProps);
            else if (lines[j].StartsWith("Ramp 2:"))
                ProcessProp("Ramp 2:", 3, lines[j], tmpOtherTrackProps);
            else if (lines[j].StartsWith("Ramp 3:"))
                ProcessProp("Ramp 3:", 4, lines[j], tmpOtherTrackProps);
            else if (lines[j].StartsWith("Direction Hint Plane:"))
                ProcessProp("Direction Hint Plane:", 5, lines[j], tmpNonCombProps);
            else if (lines[j].StartsWith("Respawn:"))
            {
                //Set the respawn
                data = lines[j].Substring(8, lines[j].Length - 8);
                // "Respawn:" is 8 characters; only position and rotation are applied, and the
                // saved scale is ignored.
                string[] parts = data.Split(VALUE_SEP[0]);

                //Find the respawn in the scene, and just move it there
                GameObject respawn = GameObject.FindWithTag("Respawn");
                // FindWithTag returns a single Respawn-tagged object, so with several in the scene
                // only that one moves.
                respawn.transform.position = GetVectorFromString(parts[0], parts[1], parts[2]);
                respawn.transform.rotation = GetQuaternionFromString(parts[3], parts[4], parts[5], parts[6]);
            }
        }
        
        // add CombineChildren component to parent, which disables all MeshRenderers of children and add a single MeshFilter with all children meshes for fast rendering
        tmpSideBlocks.AddComponent(typeof(CombineChildren));
        // Waypoints and hint planes stay uncombined, so each waypoint keeps its own renderer for
        // the materials AutoSetupWaypoints sets.
        tmpOtherTrackProps.AddComponent(typeof(CombineChildren));
		
		// Linking runs before gate building because AutoSetupWaypoints renames waypoints and the
		// gate roots take those names, e.g. "Waypoint 3 Root".
		if(!freedrive)
		{
	        // setup the waypoints
	        AutoSetupWaypoints();
	        // create the missing waypoint poles
	        AutoSetupWaypointPoles();
		}
    }

    // used in load track to extract prop position etc from one data string
    public virtual void ProcessProp(string tag, int prefabIndex, string line, GameObject newParent)
    {
        // tag includes the colon, so its length strips the whole prefix; "Ramp 2:" is 7
        // characters.
        string data = line.Substring(tag.Length, line.Length - tag.Length);
        string[] parts = data.Split(VALUE_SEP[0]);

        // low poly prefab + child combine for optimization
        GameObject tmp = (GameObject)Instantiate(propPrefabs[prefabIndex], GetVectorFromString(parts[0], parts[1], parts[2]), GetQuaternionFromString(parts[3], parts[4], parts[5], parts[6]));
        tmp.transform.localScale = GetVectorFromString(parts[7], parts[8], parts[9]);
        // Assigning the parent keeps the world position and rotation already given at
        // instantiation.
        tmp.transform.parent = newParent.transform;
    }

    // adds missing instuff to waypoints
    public virtual void AutoSetupWaypointPoles()
    {
        GameObject[] waypoints = GameObject.FindGameObjectsWithTag("Waypoint");
        Vector3 pos = new Vector3();
        foreach (GameObject waypoint in waypoints)
        {
            Waypoint w = (Waypoint)waypoint.GetComponent(typeof(Waypoint));
            
            // only look at checkpoints
            if (w.isCheckpoint)
            {
                // create root for all pole stuff
                GameObject root = new GameObject(waypoint.name + " Root");
                // Tagged Checkpoint Pole so that PurgeTrack finds and removes the whole gate.
                root.transform.position = waypoint.transform.position;
                root.tag = "Checkpoint Pole";

                // get new position and framepole
                pos = waypoint.transform.TransformPoint(Vector3.right * waypoint.transform.localScale.z);
                // Side poles sit at plus and minus localScale.z along the waypoint's local right
                // axis; TransformPoint also applies the waypoint's rotation and scale to that
                // offset.
                GameObject newPoleFramePartRight = (GameObject)Instantiate(polePrefabs[0], pos, waypoint.transform.rotation);
                newPoleFramePartRight.transform.parent = root.transform;
                pos = waypoint.transform.TransformPoint(-Vector3.right * waypoint.transform.localScale.z);
                GameObject newPoleFramePartLeft = (GameObject)Instantiate(polePrefabs[0], pos, waypoint.transform.rotation);
                newPoleFramePartLeft.transform.parent = root.transform;
                // get new position and framepole 2 (connection between the 2 poles)
                pos = waypoint.transform.TransformPoint(new Vector3(0f, 0.53f, 0));
                // The crossbar's x scale is copied from the waypoint's x scale so it spans the
                // gate.
                GameObject newPoleFrameConnection1 = (GameObject)Instantiate(polePrefabs[1], pos, waypoint.transform.rotation);
                Vector3 connectionScale = newPoleFrameConnection1.transform.localScale;
                connectionScale.x = waypoint.transform.localScale.x;
                newPoleFrameConnection1.transform.localScale = connectionScale;
                newPoleFrameConnection1.transform.parent = root.transform;
                // also add a collider, as only a 2d texture is used for better UX
                newPoleFrameConnection1.AddComponent(typeof(BoxCollider));

                // get new position and line model
                pos = waypoint.transform.TransformPoint(new Vector3(0f, 0.53f, -0.05f));
                GameObject newPoleFrameSignals1 = null;
                // The start gate uses polePrefabs[2]; every other checkpoint uses polePrefabs[3].
                if (w.startWaypoint)	// different model for start and non start ones
                    newPoleFrameSignals1 = (GameObject)Instantiate(polePrefabs[2], pos, waypoint.transform.rotation);
                else
                    newPoleFrameSignals1 = (GameObject)Instantiate(polePrefabs[3], pos, waypoint.transform.rotation);
                // also add a collider, as only a 2d texture is used for better UX
                newPoleFrameSignals1.AddComponent(typeof(BoxCollider));
                newPoleFrameSignals1.transform.parent = root.transform;

                // get new position and decorational dash model
                pos = new Vector3(0f, 0.3f, 0f) + waypoint.transform.TransformPoint(-Vector3.right * waypoint.transform.localScale.z + new Vector3(-0.02f, 0f, 0f));
                // The 0.3 rise is added after TransformPoint, so it is in world units and
                // unaffected by waypoint rotation or scale; the local 0.02 pushes the curb
                // slightly outside the pole.
                GameObject newPoleFrameCurb1 = (GameObject)Instantiate(polePrefabs[4], pos, waypoint.transform.rotation);
                newPoleFrameCurb1.transform.parent = root.transform;

                // The right-hand curb uses its own prefab, polePrefabs[5].
                pos = new Vector3(0f, 0.3f, 0f) + waypoint.transform.TransformPoint(Vector3.right * waypoint.transform.localScale.z + new Vector3(0.02f, 0f, 0f));
                GameObject newPoleFrameCurb2 = (GameObject)Instantiate(polePrefabs[5], pos, waypoint.transform.rotation);
                newPoleFrameCurb2.transform.parent = root.transform;

                // merge the stuff we added
                root.AddComponent(typeof(CombineChildren));
            }
        }
    }

    // connects waypoints together by looking at all existent waypoints and choosing the direction numbers (after END == START)
    // also connects the checkpoints the same way
    public virtual void AutoSetupWaypoints()
    {
        Waypoint startWay = null;
        bool foundStart = false;
        int waypointNumber = 0;
        // Each GetNextWaypoint or GetNextCheckpoint call scans every waypoint again, so a full lap
        // costs time quadratic in the waypoint count.
        GameObject[] waypoints = GameObject.FindGameObjectsWithTag("Waypoint");

        // first set nexts to null (important if this method gets called twice)
        foreach (GameObject waypoint in waypoints)
        {
            // Clearing old links first means a repeated call cannot leave stale references on
            // waypoints that are no longer in the chain.
            Waypoint w = (Waypoint)waypoint.GetComponent(typeof(Waypoint));
            w.nextCheckpoint = null;
            w.nextWaypoint = null;
        }

        // get start
        foreach (GameObject waypoint in waypoints)
        {
            Waypoint w = (Waypoint)waypoint.GetComponent(typeof(Waypoint));
            if (w.startWaypoint)
            {
                // If several waypoints are marked as start, the last one in the array wins.
                startWay = w;
                foundStart = true;
                waypointNumber = w.waypointNumber;
            }
        }

        // main ways
        Waypoint current = startWay;
        // A start waypoint is required; without one startWay is null and this line throws.
        startWay.name = "Waypoint 0 - Start";
        startWay.gameObject.renderer.material = materials[2];
        int i = 0;
        // GetNextWaypoint returns the smallest number strictly greater than the one given, so the
        // walk is in ascending order. With start 0 and others 2, 5 and 9, the chain is 0→2→5→9→0,
        // named 0 to 3. Waypoints numbered at or below the start's number are never linked.
        Waypoint next = GetNextWaypoint(waypointNumber);	// use specific next waypoint number NEXT.NEXT
        // At most 100 links are made in one pass.
        while (next != null && i < 100)	// only 100 just to keep a cap in case of some bugs
        {
            waypointNumber = next.waypointNumber;
            next.name = "Waypoint " + (i + 1);
            current.nextWaypoint = next;
            // wall material for checkpoints
            if (next.isCheckpoint)
                next.gameObject.renderer.material = materials[1];
            else
                next.gameObject.renderer.material = materials[0];
            i++;
            current = next;
            next = GetNextWaypoint(waypointNumber);
        }
        // Closing the loop gives the last reached waypoint the start as its successor.
        current.nextWaypoint = startWay;	// end connects to start

        // same thing but for checkpoints
        current = startWay;
        waypointNumber = startWay.waypointNumber;
        i = 0;
        // Same walk restricted to isCheckpoint waypoints, anchored at the start whether or not it
        // is a checkpoint; with checkpoints 5 and 9 the ring is start→5→9→start.
        next = GetNextCheckpoint(waypointNumber);
        while (next != null && i < 100)
        {
            waypointNumber = next.waypointNumber;
            current.nextCheckpoint = next;
            i++;
            current = next;
            next = GetNextCheckpoint(waypointNumber);
        }
        current.nextCheckpoint = startWay;
    }

    // Serializes all relevant track objects (defined in propsTags) in to one data string
    // Saves this data string into the track database memory storage
    public virtual void SaveTrack(int cup, int track)
    {
        // Lines come out grouped in propsTags order, and Respawn is saved with the rest.
        string tmpData = string.Empty;

        foreach (string tag in propsTags)
        {
            // Each ProcessSubObj block already ends with LINE_SEP, so blocks are joined directly.
            tmpData = tmpData + ProcessSubObj(tag);
        }

        // save trackdata to game storage
        trackDatabase.cupRaces[cup].cupTracks[track].trackData = tmpData;
    }

    // quite similar to SaveTrack, but for freedrive track
    public virtual void SaveFreedriveTrack()
    {
        string tmpData = string.Empty;

        foreach (string tag in propsTags)
        {
            tmpData = tmpData + ProcessSubObj(tag);
        }

        // Same format as SaveTrack, stored in the single freedrive slot.
        trackDatabase.freedriveTrack = tmpData;
    }

    // puts all transform data about a game object of specific type into a string and separates sub strings
    public virtual string ProcessSubObj(string type)
    {
        string data = string.Empty;

        GameObject[] objects = GameObject.FindGameObjectsWithTag(type);
        Waypoint w;
        foreach (GameObject obj in objects)
        {
            // add the class type first
            data = data + type + ":";

            // save position
            data = data + obj.transform.position.x + VALUE_SEP;
            data = data + obj.transform.position.y + VALUE_SEP;
            data = data + obj.transform.position.z + VALUE_SEP;

            // save rotation
            data = data + obj.transform.rotation.x + VALUE_SEP;
            data = data + obj.transform.rotation.y + VALUE_SEP;
            data = data + obj.transform.rotation.z + VALUE_SEP;
            data = data + obj.transform.rotation.w + VALUE_SEP;

            // save scale
            data = data + obj.transform.localScale.x + VALUE_SEP;
            data = data + obj.transform.localScale.y + VALUE_SEP;
            data = data + obj.transform.localScale.z + VALUE_SEP;

            // Floats are written in the current culture, so a decimal comma such as 1,5 becomes
            // 1.5. Replace runs over the whole string built so far, not just this object's
            // numbers. The waypoint data appended next is not touched in this pass.
            data = data.Replace(",", ".");
            if (type == "Waypoint")
            {
                w = (Waypoint)obj.GetComponent(typeof(Waypoint));
                // Appended after the scale's trailing separator, so loading reads it as parts[10].
                data = data + w.GetData();
            }

            // finish data line
            data = data + LINE_SEP;
        }
        // Empty when no object has the tag, which adds nothing to the saved track.
        return data;
    }

    /// <summary>
    /// Components are read in the x, y, z, w order that ProcessSubObj writes.
    /// </summary>
    private Quaternion GetQuaternionFromString(string x, string y, string z, string w)
    {
        return new Quaternion(
            ConvertStringFloat(x),
            ConvertStringFloat(y),
            ConvertStringFloat(z),
            ConvertStringFloat(w)
        );
    }

    private Vector3 GetVectorFromString(string x, string y, string z)
    {
        return new Vector3(
            ConvertStringFloat(x),
            ConvertStringFloat(y),
            ConvertStringFloat(z)
        );
    }

    // UNITY RELATED SAVING STUFF
    // converts a string to a float respecting international formats
    public virtual float ConvertStringFloat(string str)
    {
        // Accepts a comma or a dot as the decimal mark; float.Parse throws on text that is not a
        // number.
        str = str.Replace(",", ".");
        return float.Parse(str, CultureInfo.InvariantCulture);
    }

    // discover functions

    // iterates through all waypoints and checks if a specific one is a newly discovered checkpoint
    public virtual Waypoint GetNextCheckpoint(int number)
    {
        // 99999 is the starting upper bound, so numbers at or above it are never returned. The
        // strict < means the first one found wins among equal numbers.
        int next = 99999;
        Waypoint tmpWay = null;
        bool found = false;
        GameObject[] waypoints = GameObject.FindGameObjectsWithTag("Waypoint");
        foreach (GameObject w in waypoints)
        {
            Waypoint tmpWay2 = (Waypoint)w.GetComponent(typeof(Waypoint));
            if (tmpWay2.isCheckpoint && tmpWay2.waypointNumber < next && tmpWay2.waypointNumber > number)
            {
                next = tmpWay2.waypointNumber;
                tmpWay = tmpWay2;
                found = true;
            }
        }
        // if no new checkpoint has been found return null
        return (found ? tmpWay : null);
    }

    // get specific waypoint NEXT.NEXT
    public virtual Waypoint GetNextWaypoint(int number)
    {
        // Same search without the checkpoint filter; returns null once number is the highest
        // waypoint number present.
        int next = 99999;
        Waypoint tmpWay = null;
        bool found = false;
        GameObject[] waypoints = GameObject.FindGameObjectsWithTag("Waypoint");
        foreach (GameObject w in waypoints)
        {
            Waypoint tmpWay2 = (Waypoint)w.GetComponent(typeof(Waypoint));
            if (tmpWay2.waypointNumber < next && tmpWay2.waypointNumber > number)
            {
                next = tmpWay2.waypointNumber;
                tmpWay = tmpWay2;
                found = true;
            }
        }
        return (found ? tmpWay : null);
    }

    // destroys an object differently depending if at edit or runtime, otherwise destroy at edit gives error
    public virtual void SmartDestroy(GameObject p)
    {
        // Application.isEditor is also true in the editor's play mode, so DestroyImmediate runs
        // there too; built players use deferred Destroy.
        if (Application.isEditor)
            Object.DestroyImmediate(p);
        else
            Destroy(p);
    }

    // moves every single track item in scene by specified offset
    // used by track editor to handle auto track centering
    public virtual void MoveTrackItemsByOffset(Vector3 offset)
    {
        // Only objects with prop tags move, Respawn included; checkpoint gate roots and grouping
        // parents keep their place.
        GameObject[] objects;
        foreach (string tag in propsTags)
        {
            objects = GameObject.FindGameObjectsWithTag(tag);
            foreach (GameObject go in objects)
            {
                go.transform.position = go.transform.position + offset;
            }
        }
    }

    public static TrackManager GetInstance()
    {
        if (null == instance)
        {
            // FindObjectOfType searches the scene on every call until an instance is found; while
            // none exists it logs and returns null.
            instance = GameObject.FindObjectOfType(
                typeof(TrackManager)) as TrackManager;
            if (null == instance)
                Debug.Log("Could not locate a TrackManager "
                          + "object. You have to have exactly "
                          + "one instance in the scene.");
        }
        return instance;
    }

    public virtual void OnApplicationQuit()
    {
        // Clearing the static reference keeps it from outliving the scene's object.
        instance = null;
    }
}
