/*
 * Keeps one game entity present in a 3×3 tiling of the play area: a scripted center instance plus
 * eight script-free copies shifted by 200 units on x and z, with nine radar markers and nine
 * viewscreen objects when those prefabs are given. The constructor builds every instance and then
 * calls UpdatePositions. After the center is moved through Position, Rotation or Scale,
 * UpdatePositions must be called again to copy its transform onto the copies and map it onto the
 * radar canvas. The relative-player properties measure through whichever copy is nearest the
 * player, so an entity just across an edge counts as close. Destroy sets a flag, and the next
 * UpdatePositions run tears the other instances down.
 */
using System;
using UnityEngine;

/// <summary>
/// Plain C# class, not a component, so it gets no Unity callbacks of its own. Every instance it
/// owns is created in the constructor and kept in sync only when UpdatePositions is called.
/// </summary>
public class WorldEntity   
{
    /// <summary>
    /// Supplies the containers, canvases, camera and player transform used at build time, by the
    /// radar and by the angle math.
    /// </summary>
    public WorldScript World;
    /// <summary>
    /// Component taken from the center instance only. The eight copies have their MonoBehaviours
    /// stripped, so this is the single place entity logic runs.
    /// </summary>
    public WorldEntityBehaviour Behaviour;

    /// <summary>
    /// ObjectC is the authoritative instance. The other eight only mirror its transform with the
    /// matching Offset added.
    /// </summary>
    public Transform ObjectC;
    public Transform ObjectNW;
    public Transform ObjectN;
    public Transform ObjectNE;
    public Transform ObjectW;
    public Transform ObjectE;
    public Transform ObjectSW;
    public Transform ObjectS;
    public Transform ObjectSE;

    /// <summary>
    /// Radar markers, all null when no marker prefab was passed. Code checks only MarkerC for null,
    /// which stands for the whole set because all nine are created together.
    /// </summary>
    public Transform MarkerC;
    public Transform MarkerNW;
    public Transform MarkerN;
    public Transform MarkerNE;
    public Transform MarkerW;
    public Transform MarkerE;
    public Transform MarkerSW;
    public Transform MarkerS;
    public Transform MarkerSE;

    /// <summary>
    /// Viewscreen objects follow the same all-or-none rule as the markers, keyed on ViewscreenC.
    /// </summary>
    public Transform ViewscreenC;
    public Transform ViewscreenNW;
    public Transform ViewscreenN;
    public Transform ViewscreenNE;
    public Transform ViewscreenW;
    public Transform ViewscreenE;
    public Transform ViewscreenSW;
    public Transform ViewscreenS;
    public Transform ViewscreenSE;

    /// <summary>
    /// Values passed to the constructor, kept after the entity moves. Position and Rotation below
    /// always read the live center transform instead.
    /// </summary>
    public Vector3 InitPosition { get; private set; }
    public Quaternion InitRotation { get; private set; }
    /// <summary>
    /// First 8 hex characters of a GUID in "n" format. It is only appended to instance names, so
    /// shortening it has no effect on logic.
    /// </summary>
    public string EntityID { get; private set; }

    /// <summary>
    /// World-space steps for the eight copies: ±200 on x and z, with y always zero so copies stay
    /// at the center's height. The names follow +z as north and +x as east.
    /// </summary>
    public static readonly Vector3 OffsetC = new Vector3(0f, 0f, 0f);
    public static readonly Vector3 OffsetNW = new Vector3(-200f, 0f, 200f);
    public static readonly Vector3 OffsetN = new Vector3(0f, 0f, 200f);
    public static readonly Vector3 OffsetNE = new Vector3(200f, 0f, 200f);
    public static readonly Vector3 OffsetW = new Vector3(-200f, 0f, 0f);
    public static readonly Vector3 OffsetE = new Vector3(200f, 0f, 0f);
    public static readonly Vector3 OffsetSW = new Vector3(-200f, 0f, -200f);
    public static readonly Vector3 OffsetS = new Vector3(0f, 0f, -200f);
    public static readonly Vector3 OffsetSE = new Vector3(200f, 0f, -200f);

    /// <summary>
    /// Radar-canvas counterparts of the Offset values. On the canvas, x stays x and world z becomes
    /// canvas y. Each 160 equals 200 world units times the 0.8 scale used in UpdatePositions.
    /// </summary>
    public static readonly Vector3 MarkerOffsetC = new Vector3(0f, 0f, 0f);
    public static readonly Vector3 MarkerOffsetNW = new Vector3(-160f, 160f, 0f);
    public static readonly Vector3 MarkerOffsetN = new Vector3(0f, 160f, 0f);
    public static readonly Vector3 MarkerOffsetNE = new Vector3(160f, 160f, 0f);
    public static readonly Vector3 MarkerOffsetW = new Vector3(-160f, 0f, 0f);
    public static readonly Vector3 MarkerOffsetE = new Vector3(160f, 0f, 0f);
    public static readonly Vector3 MarkerOffsetSW = new Vector3(-160f, -160f, 0f);
    public static readonly Vector3 MarkerOffsetS = new Vector3(0f, -160f, 0f);
    public static readonly Vector3 MarkerOffsetSE = new Vector3(160f, -160f, 0f);

    /// <summary>
    /// Read by UpdatePositions, which shows or hides all nine viewscreens together. Changing this
    /// field has no effect until the next UpdatePositions call.
    /// </summary>
    public bool ViewscreenVisible = true;

    /// <summary>
    /// Set only by Destroy. IsDestroyed combines it with liveness checks on ObjectC.
    /// </summary>
    private bool isDestroyed = false;


    /// <summary>
    /// The world must already have its containers, canvas and camera set, because every
    /// instantiation here reads them. The prefab should carry a WorldEntityBehaviour on its root,
    /// or Behaviour will be null.
    /// </summary>
    public WorldEntity(WorldScript world, Transform prefab, Transform radarMarkerPrefab, Transform viewscreenPrefab, Vector3 position, Quaternion rotation)
    {
        World = world;
        InitPosition = position;
        InitRotation = rotation;

        EntityID = Guid.NewGuid().ToString("n").Substring(0, 8);

        // Only the center goes under the center container and keeps its scripts. The other eight
        // are parented to the distant container below.
        ObjectC = UnityEngine.Object.Instantiate(prefab, position, rotation,
            World.WorldEntityCenterContainer.transform);
        Behaviour = ObjectC.GetComponent<WorldEntityBehaviour>();

        // Unscript runs right after each copy is created, so the copies look like the entity but
        // never run its behaviour.
        Unscript(ObjectNW = UnityEngine.Object.Instantiate(prefab, position + OffsetNW, rotation,
            World.WorldEntityDistantContainer.transform));
        Unscript(ObjectN = UnityEngine.Object.Instantiate(prefab, position + OffsetN, rotation,
            World.WorldEntityDistantContainer.transform));
        Unscript(ObjectNE = UnityEngine.Object.Instantiate(prefab, position + OffsetNE, rotation,
            World.WorldEntityDistantContainer.transform));
        Unscript(ObjectW = UnityEngine.Object.Instantiate(prefab, position + OffsetW, rotation,
            World.WorldEntityDistantContainer.transform));
        Unscript(ObjectE = UnityEngine.Object.Instantiate(prefab, position + OffsetE, rotation,
            World.WorldEntityDistantContainer.transform));
        Unscript(ObjectSW = UnityEngine.Object.Instantiate(prefab, position + OffsetSW, rotation,
            World.WorldEntityDistantContainer.transform));
        Unscript(ObjectS = UnityEngine.Object.Instantiate(prefab, position + OffsetS, rotation,
            World.WorldEntityDistantContainer.transform));
        Unscript(ObjectSE = UnityEngine.Object.Instantiate(prefab, position + OffsetSE, rotation,
            World.WorldEntityDistantContainer.transform));

        // Suffixes make each instance identifiable in the hierarchy. For example, a prefab clone
        // gets " 1a2b3c4d NW" appended for its north-west copy.
        ObjectC.name += " " + EntityID + " CENTER";
        ObjectNW.name += " " + EntityID + " NW";
        ObjectN.name += " " + EntityID + " N";
        ObjectNE.name += " " + EntityID + " NE";
        ObjectW.name += " " + EntityID + " W";
        ObjectE.name += " " + EntityID + " E";
        ObjectSW.name += " " + EntityID + " SW";
        ObjectS.name += " " + EntityID + " S";
        ObjectSE.name += " " + EntityID + " SE";

        // Markers sit under the radar canvas with no world position yet. UpdatePositions sets
        // their local positions.
        if (radarMarkerPrefab != null)
        {
            MarkerC = UnityEngine.Object.Instantiate(radarMarkerPrefab, world.CockpitRadarMapCanvas.transform);
            MarkerNW = UnityEngine.Object.Instantiate(radarMarkerPrefab, world.CockpitRadarMapCanvas.transform);
            MarkerN = UnityEngine.Object.Instantiate(radarMarkerPrefab, world.CockpitRadarMapCanvas.transform);
            MarkerNE = UnityEngine.Object.Instantiate(radarMarkerPrefab, world.CockpitRadarMapCanvas.transform);
            MarkerW = UnityEngine.Object.Instantiate(radarMarkerPrefab, world.CockpitRadarMapCanvas.transform);
            MarkerE = UnityEngine.Object.Instantiate(radarMarkerPrefab, world.CockpitRadarMapCanvas.transform);
            MarkerSW = UnityEngine.Object.Instantiate(radarMarkerPrefab, world.CockpitRadarMapCanvas.transform);
            MarkerS = UnityEngine.Object.Instantiate(radarMarkerPrefab, world.CockpitRadarMapCanvas.transform);
            MarkerSE = UnityEngine.Object.Instantiate(radarMarkerPrefab, world.CockpitRadarMapCanvas.transform);
        }
        else
        {
            MarkerC = null;
        }

        // All nine viewscreens are created under the viewscreen group and placed on layer 13.
        // UpdatePositions later moves them to the entity and its offsets.
        if (viewscreenPrefab != null)
        {
            ViewscreenC = UnityEngine.Object.Instantiate(viewscreenPrefab, World.WorldEntityViewscreenGroup.transform);
            ViewscreenC.gameObject.layer = 13;
            ViewscreenNW = UnityEngine.Object.Instantiate(viewscreenPrefab, World.WorldEntityViewscreenGroup.transform);
            ViewscreenNW.gameObject.layer = 13;
            ViewscreenN = UnityEngine.Object.Instantiate(viewscreenPrefab, World.WorldEntityViewscreenGroup.transform);
            ViewscreenN.gameObject.layer = 13;
            ViewscreenNE = UnityEngine.Object.Instantiate(viewscreenPrefab, World.WorldEntityViewscreenGroup.transform);
            ViewscreenNE.gameObject.layer = 13;
            ViewscreenW = UnityEngine.Object.Instantiate(viewscreenPrefab, World.WorldEntityViewscreenGroup.transform);
            ViewscreenW.gameObject.layer = 13;
            ViewscreenE = UnityEngine.Object.Instantiate(viewscreenPrefab, World.WorldEntityViewscreenGroup.transform);
            ViewscreenE.gameObject.layer = 13;
            ViewscreenSW = UnityEngine.Object.Instantiate(viewscreenPrefab, World.WorldEntityViewscreenGroup.transform);
            ViewscreenSW.gameObject.layer = 13;
            ViewscreenS = UnityEngine.Object.Instantiate(viewscreenPrefab, World.WorldEntityViewscreenGroup.transform);
            ViewscreenS.gameObject.layer = 13;
            ViewscreenSE = UnityEngine.Object.Instantiate(viewscreenPrefab, World.WorldEntityViewscreenGroup.transform);
            ViewscreenSE.gameObject.layer = 13;

            // Only the center copy is checked for a Billboard child. All nine come from the same
            // prefab, so the result holds for each of them.
            if (ViewscreenC.Find("Billboard") != null)
            {
                ViewscreenC.Find("Billboard").GetComponent<BillboardScript>().Camera = World.ViewscreenCamera;
                ViewscreenNW.Find("Billboard").GetComponent<BillboardScript>().Camera = World.ViewscreenCamera;
                ViewscreenN.Find("Billboard").GetComponent<BillboardScript>().Camera = World.ViewscreenCamera;
                ViewscreenNE.Find("Billboard").GetComponent<BillboardScript>().Camera = World.ViewscreenCamera;
                ViewscreenW.Find("Billboard").GetComponent<BillboardScript>().Camera = World.ViewscreenCamera;
                ViewscreenE.Find("Billboard").GetComponent<BillboardScript>().Camera = World.ViewscreenCamera;
                ViewscreenSW.Find("Billboard").GetComponent<BillboardScript>().Camera = World.ViewscreenCamera;
                ViewscreenS.Find("Billboard").GetComponent<BillboardScript>().Camera = World.ViewscreenCamera;
                ViewscreenSE.Find("Billboard").GetComponent<BillboardScript>().Camera = World.ViewscreenCamera;
            }
        }
        else
        {
            ViewscreenC = null;
        }

        // Calling UpdatePositions here places copies, markers and viewscreens before the first
        // frame. Without it, markers and viewscreens would stay at their prefab defaults.
        if (!IsDestroyed())
        {
            UpdatePositions();
        }
    }


    /// <summary>
    /// Repeat calls do nothing, because the flag and the destroyed checks on ObjectC short-circuit.
    /// </summary>
    public void Destroy()
    {
        if (!IsDestroyed())
        {
            // The flag is set before calling UpdatePositions so that it takes the teardown branch
            // rather than the sync branch. Unity's Object.Destroy is deferred to the end of the
            // frame, so ObjectC can still be reached within the current frame.
            isDestroyed = true;
            try
            {
                UnityEngine.Object.Destroy(ObjectC.gameObject);
                UpdatePositions();
            }
            catch
            {
            }
        }
    }


    /// <summary>
    /// Removes every MonoBehaviour from the given object, leaving renderers, colliders and other
    /// non-script components. Destruction is deferred by Unity, so the scripts may still receive
    /// callbacks until the frame ends.
    /// </summary>
    protected void Unscript(Transform obj)
    {
        foreach (var script in obj.GetComponents(typeof(MonoBehaviour)))
        {
            UnityEngine.Object.Destroy(script);
        }
    }


    /// <summary>
    /// Must be called after any change to the center's transform, to ViewscreenVisible, or to
    /// MarkerC's active state. Otherwise copies, markers and viewscreens keep their last values.
    /// Any exception is logged with the behaviour's type name instead of propagating.
    /// </summary>
    public void UpdatePositions()
    {
        try
        {
            // Teardown branch. ObjectC is not destroyed here because Destroy handles it first.
            // Markers and viewscreens are skipped as whole sets when their center member is null.
            if (IsDestroyed())
            {
                UnityEngine.Object.Destroy(ObjectNW.gameObject);
                UnityEngine.Object.Destroy(ObjectN.gameObject);
                UnityEngine.Object.Destroy(ObjectNE.gameObject);
                UnityEngine.Object.Destroy(ObjectW.gameObject);
                UnityEngine.Object.Destroy(ObjectE.gameObject);
                UnityEngine.Object.Destroy(ObjectSW.gameObject);
                UnityEngine.Object.Destroy(ObjectS.gameObject);
                UnityEngine.Object.Destroy(ObjectSE.gameObject);
                if (MarkerC != null)
                {
                    UnityEngine.Object.Destroy(MarkerC.gameObject);
                    UnityEngine.Object.Destroy(MarkerNW.gameObject);
                    UnityEngine.Object.Destroy(MarkerN.gameObject);
                    UnityEngine.Object.Destroy(MarkerNE.gameObject);
                    UnityEngine.Object.Destroy(MarkerW.gameObject);
                    UnityEngine.Object.Destroy(MarkerE.gameObject);
                    UnityEngine.Object.Destroy(MarkerSW.gameObject);
                    UnityEngine.Object.Destroy(MarkerS.gameObject);
                    UnityEngine.Object.Destroy(MarkerSE.gameObject);
                }

                if (ViewscreenC != null)
                {
                    UnityEngine.Object.Destroy(ViewscreenC.gameObject);
                    UnityEngine.Object.Destroy(ViewscreenNW.gameObject);
                    UnityEngine.Object.Destroy(ViewscreenN.gameObject);
                    UnityEngine.Object.Destroy(ViewscreenNE.gameObject);
                    UnityEngine.Object.Destroy(ViewscreenW.gameObject);
                    UnityEngine.Object.Destroy(ViewscreenE.gameObject);
                    UnityEngine.Object.Destroy(ViewscreenSW.gameObject);
                    UnityEngine.Object.Destroy(ViewscreenS.gameObject);
                    UnityEngine.Object.Destroy(ViewscreenSE.gameObject);
                }
            }
            else
            {
                Position = ObjectC.transform.position;
                Rotation = ObjectC.transform.rotation;

                // Each copy equals the center plus a fixed offset. For example, a center at (30,
                // 5, -40) puts the NE copy at (230, 5, 160). Rotation and scale are copied
                // unchanged.
                ObjectNW.transform.position = ObjectC.transform.position + OffsetNW;
                ObjectN.transform.position = ObjectC.transform.position + OffsetN;
                ObjectNE.transform.position = ObjectC.transform.position + OffsetNE;
                ObjectW.transform.position = ObjectC.transform.position + OffsetW;
                ObjectE.transform.position = ObjectC.transform.position + OffsetE;
                ObjectSW.transform.position = ObjectC.transform.position + OffsetSW;
                ObjectS.transform.position = ObjectC.transform.position + OffsetS;
                ObjectSE.transform.position = ObjectC.transform.position + OffsetSE;
                ObjectNW.transform.rotation = ObjectC.transform.rotation;
                ObjectN.transform.rotation = ObjectC.transform.rotation;
                ObjectNE.transform.rotation = ObjectC.transform.rotation;
                ObjectW.transform.rotation = ObjectC.transform.rotation;
                ObjectE.transform.rotation = ObjectC.transform.rotation;
                ObjectSW.transform.rotation = ObjectC.transform.rotation;
                ObjectS.transform.rotation = ObjectC.transform.rotation;
                ObjectSE.transform.rotation = ObjectC.transform.rotation;
                ObjectNW.transform.localScale = ObjectC.transform.localScale;
                ObjectN.transform.localScale = ObjectC.transform.localScale;
                ObjectNE.transform.localScale = ObjectC.transform.localScale;
                ObjectW.transform.localScale = ObjectC.transform.localScale;
                ObjectE.transform.localScale = ObjectC.transform.localScale;
                ObjectSW.transform.localScale = ObjectC.transform.localScale;
                ObjectS.transform.localScale = ObjectC.transform.localScale;
                ObjectSE.transform.localScale = ObjectC.transform.localScale;

                if (MarkerC != null)
                {
                    // World x/z map to canvas x/y at 0.8 units per world unit. For example, world
                    // (50, ?, -25) becomes marker (40, -20). The fixed z of -1 keeps every marker
                    // at one depth in front of the canvas.
                    MarkerC.transform.localPosition = new Vector3(
                        ObjectC.transform.position.x / 100f * 80f,
                        ObjectC.transform.position.z / 100f * 80f,
                        -1f);
                    MarkerNW.transform.localPosition = MarkerC.transform.localPosition + MarkerOffsetNW;
                    MarkerN.transform.localPosition = MarkerC.transform.localPosition + MarkerOffsetN;
                    MarkerNE.transform.localPosition = MarkerC.transform.localPosition + MarkerOffsetNE;
                    MarkerW.transform.localPosition = MarkerC.transform.localPosition + MarkerOffsetW;
                    MarkerE.transform.localPosition = MarkerC.transform.localPosition + MarkerOffsetE;
                    MarkerSW.transform.localPosition = MarkerC.transform.localPosition + MarkerOffsetSW;
                    MarkerS.transform.localPosition = MarkerC.transform.localPosition + MarkerOffsetS;
                    MarkerSE.transform.localPosition = MarkerC.transform.localPosition + MarkerOffsetSE;

                    // Markers are rotated by the negative of the player's yaw. For example, a
                    // player yaw of 90 gives each marker a z rotation of -90.
                    MarkerC.transform.localRotation = Quaternion.Euler(new Vector3(0f, 0f, -World.PlayerContainer.transform.rotation.eulerAngles.y));
                    MarkerNW.transform.localRotation = MarkerC.transform.localRotation;
                    MarkerN.transform.localRotation = MarkerC.transform.localRotation;
                    MarkerNE.transform.localRotation = MarkerC.transform.localRotation;
                    MarkerW.transform.localRotation = MarkerC.transform.localRotation;
                    MarkerE.transform.localRotation = MarkerC.transform.localRotation;
                    MarkerSW.transform.localRotation = MarkerC.transform.localRotation;
                    MarkerS.transform.localRotation = MarkerC.transform.localRotation;
                    MarkerSE.transform.localRotation = MarkerC.transform.localRotation;

                    // Other code may toggle only MarkerC. Mirroring its activeSelf here keeps all
                    // nine markers shown or hidden together.
                    MarkerNW.gameObject.SetActive(MarkerC.gameObject.activeSelf);
                    MarkerN.gameObject.SetActive(MarkerC.gameObject.activeSelf);
                    MarkerNE.gameObject.SetActive(MarkerC.gameObject.activeSelf);
                    MarkerW.gameObject.SetActive(MarkerC.gameObject.activeSelf);
                    MarkerE.gameObject.SetActive(MarkerC.gameObject.activeSelf);
                    MarkerSW.gameObject.SetActive(MarkerC.gameObject.activeSelf);
                    MarkerS.gameObject.SetActive(MarkerC.gameObject.activeSelf);
                    MarkerSE.gameObject.SetActive(MarkerC.gameObject.activeSelf);
                }

                if (ViewscreenC != null)
                {
                    // SetActive is applied only when the center's state differs from
                    // ViewscreenVisible. All nine are set together, so the center stands for the
                    // group.
                    if (ViewscreenC.gameObject.activeSelf != ViewscreenVisible)
                    {
                        ViewscreenC.gameObject.SetActive(ViewscreenVisible);
                        ViewscreenNW.gameObject.SetActive(ViewscreenVisible);
                        ViewscreenN.gameObject.SetActive(ViewscreenVisible);
                        ViewscreenNE.gameObject.SetActive(ViewscreenVisible);
                        ViewscreenW.gameObject.SetActive(ViewscreenVisible);
                        ViewscreenE.gameObject.SetActive(ViewscreenVisible);
                        ViewscreenSW.gameObject.SetActive(ViewscreenVisible);
                        ViewscreenS.gameObject.SetActive(ViewscreenVisible);
                        ViewscreenSE.gameObject.SetActive(ViewscreenVisible);
                    }

                    // Viewscreens follow the center's world position and the same 200-unit offsets
                    // as the copies. Unlike the copies, their rotation and scale are not touched.
                    ViewscreenC.transform.position = ObjectC.transform.position;
                    ViewscreenNW.transform.position = ViewscreenC.transform.position + OffsetNW;
                    ViewscreenN.transform.position = ViewscreenC.transform.position + OffsetN;
                    ViewscreenNE.transform.position = ViewscreenC.transform.position + OffsetNE;
                    ViewscreenW.transform.position = ViewscreenC.transform.position + OffsetW;
                    ViewscreenE.transform.position = ViewscreenC.transform.position + OffsetE;
                    ViewscreenSW.transform.position = ViewscreenC.transform.position + OffsetSW;
                    ViewscreenS.transform.position = ViewscreenC.transform.position + OffsetS;
                    ViewscreenSE.transform.position = ViewscreenC.transform.position + OffsetSE;
                }
            }
        }
        catch (Exception e)
        {
            Debug.LogError($"Error updating positions in WorldEntity for '{Behaviour.GetType().Name}': {e}");
        }
    }


    /// <summary>
    /// True once Destroy has run, or when the IsDestroyed checks on ObjectC or its GameObject
    /// report it gone. Most other members read ObjectC, so callers should test this first.
    /// </summary>
    public bool IsDestroyed()
    {
        return isDestroyed || ObjectC.IsDestroyed() || ObjectC.gameObject.IsDestroyed();
    }


    /// <summary>
    /// The setter moves only the center. Copies, markers and viewscreens catch up on the next
    /// UpdatePositions call.
    /// </summary>
    public Vector3 Position
    {
        get
        {
            return ObjectC.transform.position;
        }
        set
        {
            ObjectC.transform.position = value;
        }
    }


    public Quaternion Rotation
    {
        get
        {
            return ObjectC.transform.rotation;
        }
        set
        {
            ObjectC.transform.rotation = value;
        }
    }


    /// <summary>
    /// Uses localScale, so the value is relative to the center container. UpdatePositions copies it
    /// as localScale onto the copies under the distant container.
    /// </summary>
    public Vector3 Scale
    {
        get
        {
            return ObjectC.transform.localScale;
        }
        set
        {
            ObjectC.transform.localScale = value;
        }
    }


    /// <summary>
    /// Returns the player's position shifted opposite to the offset of whichever entity copy is
    /// nearest. The distance from ObjectC to the result therefore equals the distance from the real
    /// player to that nearest copy.
    /// </summary>
    public Vector3 RelativePlayerPosition
    {
        get
        {
            // The array order fixes the switch indices below: 0 is the center, then NW, N, NE, W,
            // E, SW, S, SE.
            var positions = new Vector3[]
            {
                ObjectC.transform.position,
                ObjectNW.transform.position,
                ObjectN.transform.position,
                ObjectNE.transform.position,
                ObjectW.transform.position,
                ObjectE.transform.position,
                ObjectSW.transform.position,
                ObjectS.transform.position,
                ObjectSE.transform.position,
            };

            int index = -1;
            float minDistance = float.MaxValue;
            // A strict less-than keeps the first minimum, so on a tie the center, at index 0,
            // wins. The index stays -1 only if no distance comes out below float.MaxValue.
            for (int i = 0; i < positions.Length; i += 1)
            {
                float distance = Common.Distance2D(positions[i], World.PlayerPosition);
                if (distance < minDistance)
                {
                    minDistance = distance;
                    index = i;
                }
            }

            // Each case adds the mirror of that copy's offset. For example, with the center at x
            // 90 and the player at x -90, the W copy at -110 is nearest (distance 20), so case 4
            // returns player+E = x 110, which is 20 from the center.
            switch (index)
            {
                case 0: return World.PlayerPosition;
                case 1: return World.PlayerPosition + OffsetSE;
                case 2: return World.PlayerPosition + OffsetS;
                case 3: return World.PlayerPosition + OffsetSW;
                case 4: return World.PlayerPosition + OffsetE;
                case 5: return World.PlayerPosition + OffsetW;
                case 6: return World.PlayerPosition + OffsetNE;
                case 7: return World.PlayerPosition + OffsetN;
                case 8: return World.PlayerPosition + OffsetNW;
                default: return Vector3.zero;
            }
        }
    }


    public float RelativePlayerDistance3D
    {
        get
        {
            // This is the full 3D distance from the player to the nearest copy, height included.
            // The nearest copy is still chosen by Common.Distance2D.
            return Vector3.Distance(ObjectC.position, RelativePlayerPosition);
        }
    }


    public float RelativePlayerDistance2D
    {
        get
        {
            return Common.Distance2D(ObjectC.position, RelativePlayerPosition);
        }
    }


    /// <summary>
    /// The bearing from the player to the entity is subtracted from the player's yaw. A result of 0
    /// means the player faces the entity.
    /// </summary>
    public float RelativePlayerToEntityAngle2D
    {
        get
        {
            Vector3 entityPos = Position;
            Vector3 playerPos = RelativePlayerPosition;
            // Atan2 gives an angle counterclockwise from +x. Negating it and subtracting 270 gives
            // Unity yaw modulo 360. For example, an entity due +x gives 0 and then -270, which is
            // 90, the yaw that faces +x.
            float angle = Mathf.Atan2(entityPos.z - playerPos.z, entityPos.x - playerPos.x) * Mathf.Rad2Deg;
            angle = Common.ClampAngle(0f - angle - 270f);
            // For example, a player yaw of 90 facing an entity due +x gives 90 - 90 = 0.
            // Common.ClampAnglePosNeg then returns the difference in signed form.
            return Common.ClampAnglePosNeg(World.PlayerContainer.transform.rotation.eulerAngles.y - angle);
        }
    }
    

    /// <summary>
    /// Same as the previous property, but uses the bearing from the entity toward the player. It is
    /// still compared against the player's yaw, not the entity's rotation.
    /// </summary>
    public float RelativeEntityToPlayerAngle2D   
    {
        get
        {
            Vector3 entityPos = Position;
            Vector3 playerPos = RelativePlayerPosition;
            float angle = Mathf.Atan2(playerPos.z - entityPos.z, playerPos.x - entityPos.x) * Mathf.Rad2Deg;
            angle = Common.ClampAngle(0f - angle - 270f);
            return Common.ClampAnglePosNeg(World.PlayerContainer.transform.rotation.eulerAngles.y - angle);
        }
    }
    

    /// <summary>
    /// Each call repeats the nearest-copy search twice, once here and once inside
    /// RelativePlayerDistance2D. Both calls happen in the same frame, so they should pick the same
    /// copy.
    /// </summary>
    public float RelativePlayerToEntityPitchAngle2D   
    {
        get
        {
            Vector3 entityPosition = Position;
            Vector3 relPlayerPosition = RelativePlayerPosition;
            // Both pitches use the horizontal distance to the nearest wrapped copy. entityPitch is
            // the elevation of the entity above or below the player. forwardPitch is the elevation
            // of the player's forward vector projected to that same distance. Their signed
            // difference is the pitch the player must turn through.
            float distance = RelativePlayerDistance2D;
            // The player container's own position is the origin here, not the shifted
            // RelativePlayerPosition. Only the height difference target.y - origin.y is used, so
            // the horizontal shift makes no difference.
            Vector3 origin = World.PlayerContainer.transform.position;
            Vector3 target = World.PlayerContainer.transform.position + World.PlayerContainer.transform.forward * distance;
            float forwardFromVertical = Mathf.Atan2(distance, target.y - origin.y) * Mathf.Rad2Deg;
            // For example, with the entity 10 above the player and 10 away, Atan2(10, 10) is 45,
            // which becomes -(45 - 90) = 45 degrees up. At zero distance and equal height,
            // Atan2(0, 0) is 0, so the pitch becomes 90.
            float entityPitch = Common.ClampAngle(0f - (Mathf.Atan2(distance, entityPosition.y - relPlayerPosition.y) * Mathf.Rad2Deg - 90f));
            float forwardPitch = Common.ClampAngle(0f - (forwardFromVertical - 90f));
            // For example, with entityPitch 45 and a level forward vector (forwardFromVertical 90,
            // so forwardPitch 0), the result is 45.
            return Common.ClampAnglePosNeg(entityPitch) - Common.ClampAnglePosNeg(forwardPitch);
        }
    }
}
