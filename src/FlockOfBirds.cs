/*
 * Spawns a fixed set of bird instances once, then runs repeated flights. After a random delay,
 * Init scatters the birds in a box and gives each its own speed and flap phase. Update then moves
 * each bird forward along its local z axis until a random lifetime runs out. After that Init is
 * scheduled again with a new delay, so flights keep repeating while the object stays enabled.
 */
using UnityEngine;

public class FlockOfBirds : MonoBehaviour 
{
    public Transform birdPrefab;

    public int flockSize;
    public float scale = 1f;
    public Vector3 dimensions;
    public Vector2 startMinMax;
    public Vector2 speedMinMax;
    public Vector2 lifetimeMinMax;

    private Transform[] flock;
    private float[] speed;
    private Animator[] animators;
    private int animHash;
    private Vector3 localScale;
    private Vector3 halfDim;
    private bool inited;
    private float life;
    private float lifetime;

    void Awake()
    {
        Transform t = transform;
        flock = new Transform[flockSize];
        speed = new float[flockSize];
        animators = new Animator[flockSize];
        animHash = Animator.StringToHash("flap");
        for (int i = 0; i < flockSize; i++)
        {
            // The three arrays are sized from flockSize here, once; Init and Update loop over the
            // same count.
            flock[i] = Instantiate(birdPrefab) as Transform;
            flock[i].SetParent(t, false);
            animators[i] = flock[i].GetComponent<Animator>();
        }
    }

    void OnEnable()
    {
        // Each enable schedules Init after a random delay between startMinMax.x and startMinMax.y.
        Invoke("Init", Random.Range(startMinMax.x, startMinMax.y));
    }

    void Init()
    {
        localScale = scale * Vector3.one;
        halfDim = dimensions / 2;
        lifetime = Random.Range(lifetimeMinMax.x, lifetimeMinMax.y);
        life = 0f;
        for (int i = 0; i < flockSize; i++)
        {
            speed[i] = Random.Range(speedMinMax.x, speedMinMax.y);
            // Positions are uniform within a box of size dimensions centred on this object; for
            // example, dimensions (10, 2, 4) gives x in [-5, 5], y in [-1, 1] and z in [-2, 2].
            flock[i].localPosition = new Vector3(Random.Range(-halfDim.x, halfDim.x), Random.Range(-halfDim.y, halfDim.y), Random.Range(-halfDim.z, halfDim.z));
            flock[i].localRotation = Quaternion.identity;
            flock[i].localScale = localScale;
            // A random normalized start time keeps the birds from flapping in step.
            animators[i].Play(animHash, 0, Random.Range(0f, 1f));
        }
        inited = true;
    }

    void Update()
    {
        if (inited)
        {
            for (int i = 0; i < flockSize; i++)
            {
                flock[i].localPosition += new Vector3(0f, 0f, speed[i] * Time.deltaTime);
            }

            life += Time.deltaTime;
            if (life >= lifetime)
            {
                // Clearing inited freezes the birds until the next Init moves them to new
                // positions.
                inited = false;
                Invoke("Init", Random.Range(startMinMax.x, startMinMax.y));
            }
        }
    }

    void OnDrawGizmos()
    {
    }
}
