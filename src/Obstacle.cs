/*
 * Obstacle on a lane point of a level module, with pooled instances created by the
 * ObstacleManager. Awake collects item points and looks up the manager by tag. OnEnable picks
 * which sub-pieces and which variation child to show. Init records the lane and point, applies a
 * random turn and can face a neighbouring point. The manager records the points each obstacle
 * covers through the occupied-point methods and releases them on removal. Deactivate waits until a
 * rough box around the obstacle is out of the main camera's view and then hands the transform back
 * to the manager, which Remove does at once.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using System;
using DarkTonic.MasterAudio;

public class Obstacle : WorldItem
{
    public Transform itemGroup;

    public List<GameObject> variations = new List<GameObject>(); //varations on object to be randomly shown or hidden
    public List<Transform> itemPoints = new List<Transform>();
    public bool laneSpecificItemPoints;

    public bool subPiecesActive;
    public List<GameObject> subPieces = new List<GameObject>();

    public Vector3 dimensions = new Vector3(1, 1, 1); //dimensions of obstacle in obstacle points
    public bool allowFlipX; //allow flipping around the x axis if needed (for a longer obstacle)
    [HideInInspector]
    public int rotationOffset = 0;
    public int allowedRotationIncrement = 180; //90 will allow rotations of 0, 90, 180, 270.  180 allows rotation of 0 and 180.  0 allows neither, etc.
    public bool faceNeighborPoint = false;

    public bool isTraveling = false;

    public Bounds bounds = new Bounds();

    [HideInInspector]
    public bool hasItems = false;

    private List<Point> occupiedPoints = new List<Point>();

    public BreakableObstacle breakableObstacle = null;

    public Dictionary<Transform, List<string>> obstacleSounds = new Dictionary<Transform, List<string>>();

    [EnumFlag]
    public ObstacleEscape escapeRoute;

    public ObstacleManager obstacleManager = null;

    MeshFilter meshFilter = null;

    protected override void Awake()
    {
        base.Awake();

        // Item points are gathered from the children of itemGroup only when none were assigned, so
        // an assigned list is kept as it is.
        if (itemGroup != null && itemPoints.Count == 0)
        {
            foreach (Transform child in itemGroup)
            {
                itemPoints.Add(child);
            }
        }

        // Needs an object tagged ObstacleManager in the scene, and later calls rely on this
        // reference.
        obstacleManager = GameObject.FindGameObjectWithTag("ObstacleManager").GetComponent<ObstacleManager>();
    }

    void OnEnable()
    {
        if (subPiecesActive)
        {
            int numSubPieces = subPieces.Count;

            if (numSubPieces > 0)
            {
                int choice = 0;
                int actives = 0;

                // Each pass sets the state of every sub-piece again. With 3 sub-pieces, choice is
                // drawn from 0 to 5, so a draw of 3 to 5 matches no index and hides all of them in
                // that pass. actives caps activations across all passes at 2.
                for (int n = 0; n < obstacleManager.maxPerLane; n++)
                {
                    choice = UnityEngine.Random.Range(0, (numSubPieces * 2)); //reduce the amount of 'on' pieces - enough for a run but not so many they run into each other
                    for (int i = 0; i < numSubPieces; i++)
                    {
                        if (i == choice && actives < numSubPieces - 1)
                        {
                            subPieces[i].SetActive(true);
                            actives++;
                        }
                        else
                        {
                            subPieces[i].SetActive(false);
                        }
                    }
                }
            }
        }

        if (variations.Count > 0)
        {
            // One index is chosen and every other variation is switched off, so each activation of
            // a reused object reshuffles the variation.
            int choice = UnityEngine.Random.Range(0, variations.Count);

            for (int i = 0; i != variations.Count; i++)
            {
                if (i == choice && variations[i] != null)
                {
                    variations[i].SetActive(true);
                }
                else
                {
                    variations[i].SetActive(false);
                }
            }
        }
    }

    public override void Init(Lane ln, int ptIndex)
    {
        advanceParentModuleCount = 0;
        lane = ln;
        pointIndex = ptIndex;

        if (allowedRotationIncrement != 0)
        {
            // Integer division gives the number of steps: 90 gives 4 (0, 90, 180, 270), 180 gives
            // 2. Choice 0 skips the turn and leaves rotationOffset at its previous value, and
            // Rotate adds to the current orientation.
            int numberOfChoices = 360 / allowedRotationIncrement;
            int choice = UnityEngine.Random.Range(0, numberOfChoices);

            if (choice != 0)
            {
                rotationOffset = allowedRotationIncrement * choice;
                transform.Rotate(new Vector3(0, rotationOffset, 0));
            }
        }

        // When the manager disallows sub-pieces, the flag is cleared on this instance and any
        // pieces OnEnable switched on are hidden, so later activations skip sub-pieces.
        if (subPiecesActive && !obstacleManager.allowSubPieces)
        {
            subPiecesActive = false;

            foreach (var part in subPieces)
            {
                if (part.activeSelf)
                {
                    part.SetActive(false);
                }
            }
        }   

        if (faceNeighborPoint)
        {
            LookAtNeighborPoint();
        }

        if (OnInit != null)
        {
            OnInit();
        }
    }

    void LookAtNeighborPoint()
    {
        if (pointIndex == -1) return; //point index should be set when the obstacle is initialized

        // parentModule must be set, for example through SetParent, to a transform carrying a
        // LevelModule.
        var levelModule = parentModule.GetComponent<LevelModule>();

        Point pt = levelModule.Points(lane).GetPoint(pointIndex);
        Transform followTransform = levelModule.Points(lane).GetPointTransform(pointIndex);

        Vector3 axis = Vector3.zero;
        if (pt.rightTransform != null)
        { 
            axis = pt.rightTransform.position - followTransform.position;
        }
        else if (pt.leftTransform != null)
        {
            axis = pt.leftTransform.position - followTransform.position;
        }

        float angle = Vector3.Angle(followTransform.forward, axis);
        // Vector3.Angle is unsigned, from 0 to 180, so the sign of the cross product's y picks the
        // turning direction around the point.
        float direction = Mathf.Sign(Vector3.Cross(followTransform.forward, axis).y);

        transform.RotateAround(followTransform.position, Vector3.up, angle * direction);
    }

    public bool IsVisible()
    {
        // The centre is the pivot plus half the dimensions turned into world space, and the
        // dimensions are used directly as world lengths. For example, (1,1,2) gives an
        // axis-aligned size of (1.6,1.6,3.2).
        bounds.center = transform.position + transform.TransformDirection(dimensions / 2f);
        bounds.size = (dimensions * 1.6f); //create a bounds trying to cover the entire mesh (not a true bounds)

        Plane[] planes = GeometryUtility.CalculateFrustumPlanes(Camera.main);

        if (GeometryUtility.TestPlanesAABB(planes, bounds))
        {
            return true;
        }

        return false;
    }
         
    public void Deactivate()
    {
        StartCoroutine(DeactivateWhenInvisible());
    }

    /// <summary>
    /// Checks every half second, and only after the box leaves the view does the manager remove the
    /// obstacle by its transform.
    /// </summary>
    IEnumerator DeactivateWhenInvisible()
    {
        while (IsVisible()) //only remove the obstacle when it is no longer visible
        {
            yield return Yielders.Get(0.5f);
        }

        obstacleManager.Remove(transform);
    }

    /// <summary>
    /// Keeps the manager's itemParents entry, matched by index in loadedItems, in step with
    /// parentModule. If this obstacle is not loaded, only the local field changes, and calling with
    /// no argument clears the parent.
    /// </summary>
    public void SetParent(Transform parent = null)
    {
        int loadedIndex = obstacleManager.loadedItems.IndexOf(this);
        if (loadedIndex != -1)
        {
            obstacleManager.itemParents[loadedIndex] = parent;
        }

        parentModule = parent;
    }

    public void AddOccupiedPoint(Point point)
    {
        occupiedPoints.Add(point);
    }

    public void AddOccupiedPoints(Point[] points)
    {
        occupiedPoints.AddRange(points);
    }

    /// <summary>
    /// Removes one matching entry per given point, and points that are not held are ignored.
    /// </summary>
    public void RemoveOccupiedPoints(Point[] points)
    {
        for (int i = 0; i < points.Length; i++)
        {
            occupiedPoints.Remove(points[i]);
        }
    }

    public void ClearOccupiedPoints()
    {
        occupiedPoints.Clear();
    }

    public Point[] GetOccupiedPoints()
    {
        // Returns a new array, so the caller can go on reading it after ClearOccupiedPoints.
        return occupiedPoints.ToArray();
    }

    public void Remove()
    {
        obstacleManager.Remove(transform);
    }

    public void DisableSounds()
    {
        foreach (var obstacleSound in obstacleSounds)
        {
            // A transform with a null or empty group list has all its sounds stopped, and
            // otherwise only the listed groups are stopped.
            if (obstacleSound.Value == null || obstacleSound.Value.Count == 0)
            {
                MasterAudio.StopAllSoundsOfTransform(obstacleSound.Key);
            }
            else
            {
                for (int i = 0; i < obstacleSound.Value.Count; i++)
                {
                    MasterAudio.StopSoundGroupOfTransform(obstacleSound.Key, obstacleSound.Value[i]);
                }
            }
        }
    }
}
