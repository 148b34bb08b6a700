/*
 * Builds a terraced island from seeded Perlin noise as a flat-shaded mesh, collider and checker
 * texture. It then fills a size-by-size grid of Cell objects with a player start, a watchman, an
 * optional hunter, saplings, trees and sometimes an obelisk. A cell's type and energy decide which
 * pooled GameObject stands on it: SetCell swaps occupiers through Spawn and Despawn, and FeedCell
 * and DrainCell change energy. UpdateCell lists the cell so that Update eases its energy to a
 * whole number, while UpdateCellVisuals maps that energy back to a type and animation. Start must
 * run before Generate, because it creates the components and pools that SetCell uses.
 */
using System.Collections.Generic;
using UnityEngine;

public class IslandGenerator : MonoBehaviour
{
    public Material material;
    public PhysicMaterial physMaterial;
    /// <summary>
    /// Generate reads only elements 0 and 1: each noise period is drawn between x and y, where a
    /// larger period gives broader hills, and the noise is multiplied by z.
    /// </summary>
    [Tooltip("Octave size randomized between X and Y, and scaled by Z")]
    public Vector3[] octaves;

    /// <summary>
    /// Indexed by themeIndex, which is 0 unless the environment hazard is EnergyDrain, in which
    /// case it is 1; supplies the two checker colors and the rock color.
    /// </summary>
    public Theme[] themes;
    /// <summary>
    /// SetRandomEnvironment activates only the chosen entry's objects for each island and copies
    /// its fog and landscape material.
    /// </summary>
    public IsleEnvironment[] environments;

    /// <summary>
    /// Prefabs for the pools built in Start; the totem prefab serves saplings, trees and totems,
    /// and totemShadow marks the player's own cell.
    /// </summary>
    public GameObject watchman;
    public GameObject hunter;
    public GameObject hound;
    public GameObject totem;
    public GameObject totemShadow;
    public GameObject obelisk;
    public GameObject cairn;
    public GameObject fxThresholdRipple;
    /// <summary>
    /// Moved whenever a cell becomes Player, and sunk together with the island during an
    /// earthquake.
    /// </summary>
    public GameObject player;
    /// <summary>
    /// Shapes the rise of the partial top step in GetTotemStackHeight, evaluated on the fractional
    /// part of energy.
    /// </summary>
    public AnimationCurve rockStepCurve;

    /// <summary>
    /// Cells per side; the height grid has size + 1 corners per side, and the mesh has six vertices
    /// per cell.
    /// </summary>
    public int size = 64;
    /// <summary>
    /// When true, heights are floored to whole steps before being scaled by quantizeHeight, which
    /// produces level terraces and therefore many flat cells.
    /// </summary>
    public bool quantizeLandscapes = true;
    public bool useSecondOctave = true;
    /// <summary>
    /// A hunter is placed when difficulty plus a seed-based bonus of 0 to 0.09 exceeds this value.
    /// </summary>
    public float HunterThreshold = 0.75f;

    /// <summary>
    /// Height of the first stacked step above energy 3; each further step is 95% of the one below
    /// it. Watchman and hunter occupiers also rise by this much per unit of energy above 1.
    /// </summary>
    public static float rockStepHeight = 0.3f;
    /// <summary>
    /// World height of one terrace step, and also the speed in units per second at which an
    /// earthquake sinks the island and the player.
    /// </summary>
    const float quantizeHeight = 1.2f;

    //scratchpad, mostly
    float[] heights;
    /// <summary>
    /// Row-major by world Z: the cell under world (x, z) is cells[z * size + x], which matches
    /// GetCellAtPosition.
    /// </summary>
    [System.NonSerialized]
    public Cell[] cells;
    /// <summary>
    /// Cells whose energy is still easing; Update walks this list each frame and drops the ones
    /// that have settled.
    /// </summary>
    List<Cell> activeCells;

    Mesh mesh;
    MeshFilter mf;
    MeshRenderer mr;
    MeshCollider mc;
    Texture2D tex;

    /// <summary>
    /// A negative seed argument takes this value and then increments it, so repeated calls step
    /// through seeds in order.
    /// </summary>
    int lastSeed = 0;
    float lastDifficulty = 0;

    int themeIndex;

    IsleEnvironment environmentData = null; //current island's environment

    float hazardDuration = 60f;
    /// <summary>
    /// Seconds until the next lightning strike or earthquake collapse; InitGameplay resets it to
    /// 45.
    /// </summary>
    float hazardTimer = 45f;

    float timer = 0; //for updates, cranking up fps using the profiler

    MenuManager menu;

    /// <summary>
    /// Adds the mesh components and builds the pools before the first island is generated, because
    /// SetCell and Spawn depend on both.
    /// </summary>
    void Start()
    {
        mf = gameObject.AddComponent<MeshFilter>();
        mr = gameObject.AddComponent<MeshRenderer>();
        mc = gameObject.AddComponent<MeshCollider>();
        mc.cookingOptions = MeshColliderCookingOptions.None;

        // Requires a scene object named "Menu" that carries a MenuManager; it supplies sounds,
        // state changes, effects and the player picker.
        menu = GameObject.Find("Menu").GetComponent<MenuManager>();

        // Indexed by casting Cell.eType. Types given no pool here stay null; Spawn redirects Tree
        // and Totem to the Sapling pool and logs an error for any other type without a pool.
        pools = new Pool[(int)Cell.eType.NumTypes];
        pools[(int)Cell.eType.Sapling] = new Pool(200, totem);
        pools[(int)Cell.eType.Watchman] = new Pool(5, watchman);
        pools[(int)Cell.eType.Hunter] = new Pool(5, hunter);
        pools[(int)Cell.eType.Hound] = new Pool(20, hound);
        pools[(int)Cell.eType.Player] = new Pool(5, totemShadow);
        pools[(int)Cell.eType.Cairn] = new Pool(5, cairn);
        pools[(int)Cell.eType.Obelisk] = new Pool(5, obelisk);
        pools[(int)Cell.eType.fxThresholdRipple] = new Pool(5, fxThresholdRipple);
        activeCells = new List<Cell>();

        // The negative seed makes Generate use lastSeed, and difficulty 0 forces environment 0.
        Generate(-1, 0, 0f);
    }

    /// <summary>
    /// Despawn only hides objects, so every child stays parented under the island. Cells are
    /// flushed in place, and the transform returns to the origin, which undoes any earthquake sink.
    /// </summary>
    void Flush()
    {
        //kill all objects (and garbage collect) before continuing
        for (int i = transform.childCount - 1; i >= 0; i--)
            Despawn(transform.GetChild(i).gameObject);

        //deactivate cells that have memory allocations inside
        if (cells != null)
        {
            // Loops up to the current size, so size must not change after cells has been
            // allocated.
            for (int x = 0; x < size; x++)
            {
                for (int y = 0; y < size; y++)
                {
                    if (cells[x + y * size] != null)
                        cells[x + y * size].Flush();
                }
            }
        }

        // Clearing the list stops Update from touching cells of the discarded island.
        activeCells.Clear();

        //clean board
        gameObject.transform.position = Vector3.zero;
    }

    public void InitGameplay()
    {
        hazardTimer = 45f;
    }

    public bool IsTutorial()
    {
        return false;
    }

    public void UpdateEnvironment(float dt, PlayerPicker plr)
    {
        // Depends on environmentData, which Generate sets, so this method must only be called
        // after a Generate. The ambient loop is requested on every call.
        if (environmentData.sfxAmbientLoop != null)
            menu.PlaySFXLoop(ref environmentData.sfxAmbientLoop, plr.transform, 1f, 1f);

        switch (environmentData.hazard)
        {
            default:
                break;

            case IsleEnvironment.eHazard.EnergyDrain:
                // Drains 0.025 energy per second of dt from the player.
                plr.GentlyDrainEnergy(dt * 0.025f);
                break;

            case IsleEnvironment.eHazard.Lightning:
                hazardTimer -= dt;

                if (hazardTimer < 0)
                {
                    menu.PlaySFX(ref environmentData.sfxEventPrimary, plr.transform.position, 1f);
                    // After a strike, the next one comes 45 to 75 seconds later.
                    hazardTimer = 45 + Random.Range(0f, 30f);
                }
                break;

            case IsleEnvironment.eHazard.Earthquake:
                hazardTimer -= dt;

                // hazardTimer + dt is last frame's value, so each test fires only on the frame the
                // timer crosses 32, 19, 11, 6 or 3 seconds, which spaces the tremors closer and
                // closer together.
                if ((hazardTimer < 32 && hazardTimer + dt > 32)
                    || (hazardTimer < 19 && hazardTimer + dt > 19)
                    || (hazardTimer < 11 && hazardTimer + dt > 11)
                    || (hazardTimer < 6 && hazardTimer + dt > 6)
                    || (hazardTimer < 3 && hazardTimer + dt > 3))
                {
                    // Strength and volume rise as the timer falls: at 32 seconds the shake is 0.6
                    // and the volume 0.2; at 3 seconds they are about 1.05 and 0.93.
                    plr.CameraShake(1.1f - hazardTimer/64f);
                    menu.PlaySFX(ref environmentData.sfxEventSecondary, plr.transform.position, 1f - hazardTimer / 40);
                }

                if (hazardTimer < 1f && hazardTimer + dt > 1)
                {
                    plr.CameraShake(3f);
                    menu.PlaySFX(ref environmentData.sfxEventPrimary, plr.transform.position, 1f);
                }

                // During the last second the island and the player sink together; the next Flush
                // puts the island back at the origin.
                if (hazardTimer < 1f)
                {
                    //kind of hacky levitation; dragging player and feeder down with island as mirage effect
                    var p = gameObject.transform.position;
                    p.y -= dt * quantizeHeight;
                    gameObject.transform.position = p;
                    p = player.transform.position;
                    p.y -= dt * quantizeHeight;
                    player.transform.position = p;
                }

                // Starts a new earthquake cycle of 45 to 75 seconds.
                if (hazardTimer < 0f)
                    hazardTimer = 45 + Random.Range(0f, 30f);
                break;
        }
    }

    public int GetLastSeed()
    {
        return lastSeed;
    }

    public float GetLastDifficulty()
    {
        return lastDifficulty;
    }

    public IsleEnvironment GetEnvironmentData()
    {
        return environmentData;
    }

    /// <summary>
    /// Rebuilds an island from its stored index, seed, difficulty and obelisk value.
    /// </summary>
    public void Generate(Island isle)
    {
        Generate(isle.idx, isle.seed, isle.difficulty, isle.obelisk);
    }

    //call with a negative seed to use the next seed in sequence
    public void Generate(int island_id, int seed, float difficulty, int obelisk = -1, bool forceDaytime = false)
    {
        Flush();

        // A negative difficulty is drawn from the Random state left by earlier calls, because the
        // seed is only applied further down.
        if (difficulty < 0f)
            difficulty = Random.Range(0f, 1f);

        bool randomSeed = true;
        UnityEngine.Debug.Log("Generate island from seed " + seed);

        // randomSeed stays true for an explicit seed and becomes false for a sequence seed; only
        // explicit seeds run the start-cell sight search later on.
        if (seed < 0)
        {
            // Post-increment: this island uses the current lastSeed, and the next sequence call
            // gets the following value.
            seed = lastSeed ++;
            randomSeed = false;
        }
        else
        {
            lastSeed = seed;
        }

        lastDifficulty = difficulty;

        // Meshes created at runtime are not freed when dropped, so the previous one is destroyed
        // before the new one replaces it.
        Destroy(mesh);
        mesh = new Mesh();
        mesh.name = "Island_" + seed;
        mf.mesh = mesh;
        mc.sharedMesh = mesh;
        mc.material = physMaterial;

        // From here on, every Random call (environment, noise offsets, shape, colors and
        // placement) follows the seed's sequence.
        Random.InitState(seed);

        // forceDaytime passes difficulty 0, which forces environment 0. This call replaces the
        // renderer's material, so it has to come before the texture is assigned.
        SetRandomEnvironment(forceDaytime ? 0 : difficulty, obelisk >=0);

        themeIndex = 0;

        if (environmentData.hazard == IsleEnvironment.eHazard.EnergyDrain)
            themeIndex = 1;

        float ox = Random.Range(-1000f, 1000f);
        float oy = Random.Range(-1000f, 1000f);

        float fx = Random.Range(octaves[0].x, octaves[0].y);
        float fxx = Random.Range(octaves[1].x, octaves[1].y);
        float fa = octaves[0].z;
        float faa = octaves[1].z;

        // Heights sit on the (size+1)² corners. The other arrays hold six entries per cell,
        // because each cell is two triangles that do not share vertices, which gives flat shading.
        heights = new float[(size + 1) * (size + 1)];
        Vector3[] verts = new Vector3[size * size * 6];
        Vector3[] normals = new Vector3[size * size * 6];
        Vector2[] uvs = new Vector2[size * size * 6];
        int[] indices = new int[size * size * 6];

        cells = new Cell[size * size];

        UnityEngine.Debug.Log("Generate(): Allocated " + ((size * size) * 4) + " verts and " + ((size * size) * 6) + " indices.");

        float f = 0;

        Vector2 c = new Vector2(size * 0.5f, size * 0.5f);
        Vector2 v = Vector2.zero;
        // fp picks the shape: below 20 is a smooth round island, 20 to 50 a round island with a
        // steep rim, 50 to 70 a smooth squarish island, and otherwise a squarish island with a
        // steep rim.
        float fp = Random.Range(0f, 100f);

        float ild = 1f - difficulty;

        //actual island height generation
        //also finds the highest point and raises it by 1 to seed a good starting region
        int mx = 32, my = 32;
        // mh starts at 0, so if no corner rises above 0, the corner at 32,32 is the one raised
        // below.
        float mh = 0;
        for (int x = 0; x < size + 1; x++)
        {
            for (int y = 0; y < size + 1; y++)
            {
                v.x = x + 0.5f;
                v.y = y + 0.5f;
                Vector2 j = v - c;

                f = Mathf.PerlinNoise(x / fx + ox, y / fx + oy) * fa;
                if (useSecondOctave)
                    f += Mathf.PerlinNoise(x / fxx + ox, y / fxx + oy) * faa;

                // Harder islands get taller relief, scaled from 0.7x at difficulty 0 up to 1.6x at
                // difficulty 1.
                f *= Mathf.Lerp(0.7f, 1.6f, difficulty);
                // Amounts to subtracting 5·ild³: difficulty 0 lowers everything by 5, difficulty
                // 0.5 by 0.625, and difficulty 1 by nothing.
                f -= Mathf.Lerp(5f, 0f, 1f - ild * ild * ild);

                if (fp < 50f)
                {
                    //cone island
                    float d = Mathf.Clamp(j.magnitude / (size * 0.5f), 0f, 1f);
                    // d runs from 0 at the center to 1 at the inscribed circle. The factor (1 -
                    // d²) fades the relief out, and subtracting 1 or 5 times d² pulls the rim down
                    // gently or steeply.
                    if (fp < 20f)
                    {
                        //smooth cone
                        f *= (1f - d*d);
                        f -= 1f * (d * d);
                    }
                    else
                    {
                        //conial chasm where center is Z-1
                        f *= (1f - d * d);
                        f -= 5f * (d * d);
                    }
                    
                    // Easy islands get an extra linear falloff toward the edge.
                    if (difficulty < 0.25)
                        f *= (1f - d);
                }
                else
                {
                    //square island
                    float d = Mathf.Clamp(((j.magnitude) + Mathf.Max(Mathf.Abs(j.x), Mathf.Abs(j.y))) * 0.5f / (size * 0.5f), 0f, 1f);
                    // The square variant's d averages Euclidean and Chebyshev distance, giving a
                    // rounded-square outline; the two rim profiles match the round case.
                    if (fp < 70f)
                    {
                        //smooth cone
                        f *= (1f - d * d);
                        f -= 1f * (d * d);
                    }
                    else
                    {
                        //conial chasm where center is Z-1
                        f *= (1f - d * d);
                        f -= 5f * (d * d);
                    }

                    if (difficulty < 0.25)
                        f *= (1f - d);
                }

                // Corners in the first two rows and columns and in the last row and column are
                // forced to height 0.
                if (x <= 1 || y <= 1 || x >= size || y >= size) //necessary for teleporting the island that followers don't destroy feet/the edge
                    f = 0f;

                // Halving before the floor means one terrace step spans two units of noise: f =
                // 3.7 becomes 1.85, then 1, and is stored as 1.2.
                f *= 0.5f;

                //floats to tiered steps
                if (quantizeLandscapes)
                    f = Mathf.Floor(f);

                heights[y * (size + 1) + x] = f * quantizeHeight;

                if (f > mh)
                {
                    mh = f;
                    mx = x;
                    my = y;
                }
            }
        }
        // Raises the highest corner by 1 world unit; the neighbourhood pass below spreads this
        // bump to the corners just before it in x and z.
        heights[my * (size + 1) + mx] ++;

        //fit min heights around cells for 2D Floats
        for (int x = 0; x < size; x++)
        {
            // The loop's x is the row (world Z) and y is the column. Each corner takes the largest
            // of itself and the corners at +x, +z and +x+z. Those neighbours have not been
            // rewritten yet, so this is a maximum over the original 2×2 block.
            for (int y = 0; y < size; y++)
            {
                if (cells[x * size + y] == null)
                    cells[x * size + y] = new Cell();

                cells[x * size + y].Init();

                if (heights[x * (size + 1) + y] < heights[x * (size + 1) + y + 1])
                    heights[x * (size + 1) + y] = heights[x * (size + 1) + y + 1];

                if (heights[x * (size + 1) + y] < heights[(x + 1) * (size + 1) + y])
                    heights[x * (size + 1) + y] = heights[(x + 1) * (size + 1) + y];

                if (heights[x * (size + 1) + y] < heights[(x + 1) * (size + 1) + y + 1])
                    heights[x * (size + 1) + y] = heights[(x + 1) * (size + 1) + y + 1];
            }
        }

        //build mesh triangles and color
        float low = 99999.9f;
        float colorRange = 1f / size;

        // Each cell's four corners go into slots 0 to 3, and two duplicates go into slots 4 and 5,
        // so every triangle owns its vertices and gets a single face normal.
        for (int x = 0; x < size; x++)
        {
            for (int y = 0; y < size; y++)
            {
                int idxOffset = x + size * y;

                // Heights are read as heights[z*(size+1)+x], the same layout the noise pass wrote.
                verts[idxOffset * 6 + 0] = new Vector3(x + 0, heights[x + y * (size + 1)], y + 0);
                verts[idxOffset * 6 + 1] = new Vector3(x + 1, heights[x + 1 + y * (size + 1)], y + 0);
                verts[idxOffset * 6 + 2] = new Vector3(x + 0, heights[x + (y + 1) * (size + 1)], y + 1);
                verts[idxOffset * 6 + 3] = new Vector3(x + 1, heights[x + 1 + (y + 1) * (size + 1)], y + 1);

                // UVs step by 1/size, so each cell maps to exactly one texel of the size×size
                // texture.
                uvs[idxOffset * 6 + 0] = new Vector2(x * colorRange, y * colorRange);
                uvs[idxOffset * 6 + 1] = new Vector2((x + 1) * colorRange, y * colorRange);
                uvs[idxOffset * 6 + 2] = new Vector2(x * colorRange, (y + 1) * colorRange);
                uvs[idxOffset * 6 + 3] = new Vector2((x + 1) * colorRange, (y + 1) * colorRange);

                // When corner 1 (+x) and corner 2 (+z) differ in height, the quad is split along
                // the 1-2 diagonal into triangles 0-2-1 and 1-2-3; otherwise it is split along
                // 0-3.
                if (heights[x + 1 + y * (size + 1)] != heights[x + (y + 1) * (size + 1)])
                {
                    verts[idxOffset * 6 + 4] = verts[idxOffset * 6 + 1];
                    verts[idxOffset * 6 + 5] = verts[idxOffset * 6 + 2];

                    uvs[idxOffset * 6 + 4] = uvs[idxOffset * 6 + 1];
                    uvs[idxOffset * 6 + 5] = uvs[idxOffset * 6 + 2];

                    Vector3 b = verts[idxOffset * 6 + 5] - verts[idxOffset * 6 + 4];

                    indices[idxOffset * 6 + 0] = idxOffset * 6 + 0;
                    indices[idxOffset * 6 + 1] = idxOffset * 6 + 2;
                    indices[idxOffset * 6 + 2] = idxOffset * 6 + 1;

                    Vector3 a = verts[idxOffset * 6 + 1] - verts[idxOffset * 6 + 0];
                    indices[idxOffset * 6 + 3] = idxOffset * 6 + 4;
                    indices[idxOffset * 6 + 4] = idxOffset * 6 + 5;
                    indices[idxOffset * 6 + 5] = idxOffset * 6 + 3;

                    Vector3 d = verts[idxOffset * 6 + 2] - verts[idxOffset * 6 + 3];

                    // Each triangle's normal is the cross product of two of its edges, copied to
                    // its three vertices.
                    normals[idxOffset * 6 + 0] = Vector3.Cross(a, -b);
                    normals[idxOffset * 6 + 1] = normals[idxOffset * 6 + 0];
                    normals[idxOffset * 6 + 2] = normals[idxOffset * 6 + 0];

                    normals[idxOffset * 6 + 3] = Vector3.Cross(d, b);
                    normals[idxOffset * 6 + 4] = normals[idxOffset * 6 + 3];
                    normals[idxOffset * 6 + 5] = normals[idxOffset * 6 + 3];
                }
                else
                {
                    // Slots 4 and 5 repeat corners 3 and 0, so the second triangle is 2-3-0.
                    verts[idxOffset * 6 + 4] = verts[idxOffset * 6 + 3];
                    verts[idxOffset * 6 + 5] = verts[idxOffset * 6 + 0];

                    uvs[idxOffset * 6 + 4] = uvs[idxOffset * 6 + 3];
                    uvs[idxOffset * 6 + 5] = uvs[idxOffset * 6 + 0];

                    Vector3 b = verts[idxOffset * 6 + 5] - verts[idxOffset * 6 + 4];

                    indices[idxOffset * 6 + 0] = idxOffset * 6 + 0;
                    indices[idxOffset * 6 + 1] = idxOffset * 6 + 3;
                    indices[idxOffset * 6 + 2] = idxOffset * 6 + 1;

                    Vector3 a = verts[idxOffset * 6 + 3] - verts[idxOffset * 6 + 1];
                    indices[idxOffset * 6 + 3] = idxOffset * 6 + 2;
                    indices[idxOffset * 6 + 4] = idxOffset * 6 + 4;
                    indices[idxOffset * 6 + 5] = idxOffset * 6 + 5;

                    Vector3 d = verts[idxOffset * 6 + 4] - verts[idxOffset * 6 + 2];

                    normals[idxOffset * 6 + 0] = Vector3.Cross(a, -b);
                    normals[idxOffset * 6 + 1] = normals[idxOffset * 6 + 0];
                    normals[idxOffset * 6 + 3] = normals[idxOffset * 6 + 0];

                    normals[idxOffset * 6 + 2] = Vector3.Cross(d, b);
                    normals[idxOffset * 6 + 4] = normals[idxOffset * 6 + 2];
                    normals[idxOffset * 6 + 5] = normals[idxOffset * 6 + 2];
                }

                if (verts[idxOffset * 6 + 0].y < low)
                    low = verts[idxOffset * 6 + 0].y;
            }
        }

        mesh.vertices = verts;
        mesh.normals = normals;
        mesh.uv = uvs;
        mesh.triangles = indices;
        mf.mesh = mesh;

        // Clearing sharedMesh and assigning it again makes the collider rebuild from the filled
        // mesh; it was first assigned while the mesh was still empty.
        mc.sharedMesh = null;
        mc.sharedMesh = mesh;

        Destroy(tex);
        tex = new Texture2D(size, size, TextureFormat.ARGB32, false);
        tex.wrapMode = TextureWrapMode.Clamp;

        // Theme colors are jittered in HSV by ±0.15 for the two checker colors and by ±0.3 for
        // rock, so each seed gets its own palette.
        float cv = 0.15f;
        Color.RGBToHSV(themes[themeIndex].colorCheckA, out float h, out float s, out float val);
        Color32 c0 = Random.ColorHSV(h - cv, h + cv, s - cv, s + cv, val - cv, val + cv);

        Color.RGBToHSV(themes[themeIndex].colorCheckB, out h, out s, out val);
        Color32 c1 = Random.ColorHSV(h - cv, h + cv, s - cv, s + cv, val - cv, val + cv);

        cv *= 2f;
        Color.RGBToHSV(themes[themeIndex].colorRock, out h, out s, out val);
        Color32 c2 = Random.ColorHSV(h - cv, h + cv, s - cv, s + cv, val - cv, val + cv);

        // Holds the world X and Z of the highest flat cell, which becomes the watchman's cell.
        int bx = 0; //find peak return position target
        int by = 0;
        float bf = 0;
        List<Cell> landCells = new List<Cell>();

        // Here the outer y is world X and the inner x is world Z: cells[x*size+y] sits at world
        // (y, x), which is why the pixel and ground-position calls swap the loop variables.
        for (int y = 0; y < size; y++)
        {
            for (int x = 0; x < size; x++)
            {
                // Reset to Null with init, so the cell starts with energy 0 before its flatness is
                // decided.
                SetCell(cells[x * size + y], Cell.eType.Null, true);

                float hz = heights[x * (size + 1) + y];

                tex.SetPixel(y, x, (x + y) % 2 == 0 ? c0 : c1);

                // A cell is flat only when all four corners share one height of at least 1. Sloped
                // or low cells are painted rock color, get no ground position, and never join
                // landCells.
                if (heights[x * (size + 1) + y + 1] != hz || heights[(x + 1) * (size + 1) + y] != hz || heights[(x + 1) * (size + 1) + y + 1] != hz || hz < 1f)
                {
                    tex.SetPixel(y, x, c2);
                    cells[x * size + y].flat = false;
                }
                else
                {
                    // The ground position is the cell's center at its corner height.
                    Vector3 pos = new Vector3(y + 0.5f, hz, x + 0.5f);

                    cells[x * size + y].flat = true;
                    cells[x * size + y].SetGroundPos(pos);

                    if (hz > bf)
                    {
                        bf = hz;
                        bx = y;
                        by = x;
                    }

                    landCells.Add(cells[x * size + y]);
                }
            }
        }

        tex.Apply();
        // Point filtering keeps the one-texel-per-cell checkerboard crisp.
        tex.filterMode = FilterMode.Point;
        // Goes through mr.material, the material SetRandomEnvironment just assigned, so the
        // texture lands on the current environment's material.
        mr.material.mainTexture = tex;

        // Ordering comes from Cell's own comparison; entry 0 is the first start candidate.
        landCells.Sort();

        int c_idx = 0;
        //spawn requires a suitable cell
        if (randomSeed)
        {
            //prevents starting inside landmass by deliberately searching for a cell with open space above it
            while (ScanForEmptyCellNearby(GetGroundPosPure(landCells[c_idx]).y - 0.1f, GetGroundPosPure(landCells[c_idx]).y + 2f, GetGroundPosPure(landCells[c_idx]), 256f, true) == null)
                c_idx++;
        }

        // Truncating the ground position's x and z (the cell center plus 0.5) recovers the cell's
        // column and row.
        SetCell((int)landCells[c_idx].GetGroundPos().x, (int)landCells[c_idx].GetGroundPos().z, Cell.eType.Player, true);
        SetCell(bx, by, Cell.eType.Watchman, true);

        // seed % 10 adds 0 to 0.09: difficulty 0.7 with seed 57 gives 0.77, which is above the
        // default 0.75, so a hunter is placed.
        if (difficulty + (seed % 10) * 0.01f > HunterThreshold)
        {
            bf = -99.9f;
            Vector2 ppos = new Vector2(bx, by);
            Vector2 cpos = new Vector2(0, 0);

            for (int x = 0; x < size; x++)
            {
                for (int y = 0; y < size; y++)
                {
                    if (cells[y * size + x].flat)
                    {
                        cpos.x = x;
                        cpos.y = y;

                        float hz = heights[y * (size + 1) + x];
                        // Flat cells within 20 units of the watchman lose 0.05 per unit of squared
                        // distance short of 400; a cell 10 units away loses 15. This pushes the
                        // hunter onto the highest ground that is far from the watchman.
                        float mdp = 0.05f * Mathf.Max(0f, 400f - (cpos - ppos).sqrMagnitude);
                        hz -= mdp;

                        if (hz > bf)
                        {
                            bf = hz;
                            bx = x;
                            by = y;
                        }
                    }
                }
            }

            SetCell(bx, by, Cell.eType.Hunter, true);
        }

        // Difficulty 0.5 gives 30, which means 15 saplings and 7 trees; difficulty 1 gives 20,
        // which means 10 saplings and 5 trees.
        int num_trees = 40 - (int)(difficulty * 20f);

        for (int x = 0; x < num_trees >> 1; x++)
        {
            // Starts at a random entry among the first Count - 10, then probes forward with
            // wraparound to the next Null cell. The probe loops until it finds one, so there must
            // be more land cells than objects placed.
            int c_x = Random.Range(0, landCells.Count - 10);
            Cell t = landCells[c_x];
            while (t.type != Cell.eType.Null)
            {
                c_x++;
                if (c_x >= landCells.Count)
                    c_x = 0;

                t = landCells[c_x];
            }

            SetCell(t, Cell.eType.Sapling, true);
        }

        for (int x = 0; x < num_trees >> 2; x++)
        {

            // Trees are placed the same way, after the saplings, so they skip cells already taken.
            int c_x = Random.Range(0, landCells.Count - 10);
            Cell t = landCells[c_x];
            while (t.type != Cell.eType.Null)
            {
                c_x++;
                if (c_x >= landCells.Count)
                    c_x = 0;

                t = landCells[c_x];
            }

            SetCell(t, Cell.eType.Tree, true);
        }


        // Presence is taken from MenuManager by island id rather than from the obelisk argument.
        if (menu.IsObeliskPresent(island_id))
        {
            //semi-random but favoring faraway points
            var center = new Vector3(size * 0.5f, 0, size * 0.5f);
            
            // Reflects the start cell through the center: with size 64, a start at (10.5, 50.5)
            // becomes (53.5, 13.5), on the far side of the island.
            var mirrored = new Vector3(landCells[c_idx].GetGroundPos().x, 0, landCells[c_idx].GetGroundPos().z);

            //mirror up the island
            mirrored -= center;
            mirrored *= -1f;
            mirrored += center;

            // No height band and no sight test; a null result leaves the island without an
            // obelisk.
            Cell t = ScanForEmptyCellNearby(0f, 9999f, mirrored, 256f, false);

            if (t != null)
            {
                SetCell(t, Cell.eType.Obelisk, true);
            }
        }
    }

    //env random picker
    public void SetRandomEnvironment(float difficulty, bool obelisk)
    {
        int env = Random.Range(0, environments.Length);

        // An obelisk island that rolls entry 5 rerolls over every entry except the last.
        if (obelisk && env == 5)
            env = Random.Range(0, environments.Length - 1);

        // Near-zero difficulty always forces environment 0.
        if (difficulty < 0.025f)
            env = 0;

        for (int idx = 0; idx < environments.Length; idx++)
        {
            if (environments[idx].environment != null)
                environments[idx].environment.SetActive(idx == env);

            if (environments[idx].particles != null)
                environments[idx].particles.SetActive(idx == env);
        }

        RenderSettings.fogColor = environments[env].fogColor;
        RenderSettings.fogDensity = environments[env].fogDensity;
        mr.material = environments[env].landscapeMtl;

        environmentData = environments[env];
    }
    
    //util
    public Vector3 GetGroundPos(Cell c, bool adjustForStack = true)
    {
        // Adds the energy-based stack height for the player and totems unless adjustForStack is
        // false. Every other type returns the cell's ground position plus the island offset.
        if (c.type == Cell.eType.Player || c.type == Cell.eType.Totem)
        {
            float offset = GetTotemStackHeight(c.energy);

            Vector3 v = c.GetGroundPos() + gameObject.transform.position;

            if (adjustForStack)
                v.y += offset;

            return v;
        }

        return c.GetGroundPos() + gameObject.transform.position;
    }

    public Vector3 GetGroundPosPure(Cell c)
    {
        return c.GetGroundPos() + gameObject.transform.position;
    }

    /// <summary>
    /// x is world X and y is world Z.
    /// </summary>
    public void SetCell(int x, int y, Cell.eType t, bool init)
    {
        Cell c = cells[x + (y * size)];
        SetCell(c, t, init);
    }

    Pool[] pools;

    /// <summary>
    /// Returns null when the type has no pool (after logging an error) or when FindUnused gives
    /// nothing; callers store that null as the occupier.
    /// </summary>
    public GameObject Spawn(Cell.eType type, Vector3 pos, Quaternion quat, Transform parent)
    {
        if (type == Cell.eType.Tree || type == Cell.eType.Totem)
            type = Cell.eType.Sapling;

        if (pools[(int)type] != null)
        {
            var go = pools[(int)type].FindUnused();

            if (go)
            {
                go.transform.SetParent(parent);
                go.transform.SetPositionAndRotation(pos, quat);
                go.SetActive(true);

                return go;
            }
        }
        else
        {
            UnityEngine.Debug.LogError("Attempted to spawn from empty pool!");
        }

        return null;
    }

    public void Despawn(GameObject obj)
    {
        // Only deactivates the object; it keeps its parent and transform.
        obj.SetActive(false);
    }

    //None -> totem -> tree -> sapling -> tree -> totem
    public void SetCell(Cell c, Cell.eType t, bool init = false)
    {
        Cell.eType old = c.type;

        // An unchanged type is ignored unless init is set, which is also what stops the nested
        // SetCell calls from UpdateCellVisuals once the type has settled.
        if (old != t || init == true)
        {
            //rules for considering an eat to actually just be a vis update are here
            bool doVisuals = true;

            // Outside init, moving between Sapling, Tree and Totem keeps the existing occupier,
            // and only its animation changes; any other change despawns it.
            if (init == false)
            {
                if (t == Cell.eType.Totem && (old == Cell.eType.Tree || old == Cell.eType.Sapling))
                    doVisuals = false;

                if (t == Cell.eType.Tree && (old == Cell.eType.Totem || old == Cell.eType.Sapling))
                    doVisuals = false;

                if (t == Cell.eType.Sapling && (old == Cell.eType.Tree || old == Cell.eType.Totem))
                    doVisuals = false;
            }

            Quaternion quat = new Quaternion();
            // A random yaw for plants, rocks, obelisks and cairns; during Generate this draws from
            // the seeded sequence.
            quat.eulerAngles = new Vector3(0, UnityEngine.Random.Range(0f, 360f), 0);

            //despawn the old type if it's valid
            if (c.occupier != null && doVisuals)
            {
                Despawn(c.occupier);
                c.occupier = null;
            }

            // Leaving the Watchman type ends the level. Leaving Obelisk shows lore chosen by
            // energy: 1.95 or more picks entry 0, and anything less picks entry 1.
            switch (old)
            {
                case Cell.eType.Watchman:
                    //end of level (if we're the watchman.. and we're dead)
                    menu.SetState(MenuManager.eState.LevelComplete);
                    break;

                case Cell.eType.Obelisk:
                    string lore = null;

                    if (c.energy >= 2f - 0.05f)
                        lore = menu.GetCurrentSave().FindLore(menu.GetActiveIsland(), 0);
                    else
                        lore = menu.GetCurrentSave().FindLore(menu.GetActiveIsland(), 1);

                    menu.RequestMessage(c, lore);
                    break;
            }

            c.type = t;

            switch (t)
            {
                case Cell.eType.Player:
                    // Read before the player moves, so the cell under the previous position can be
                    // turned into a totem.
                    Vector3 oldPos = player.transform.position;

                    Vector3 pos = GetGroundPos(c);
                    player.transform.position = pos;
                    c.occupier = Spawn(Cell.eType.Player, pos, Quaternion.identity, gameObject.transform);

                    if (init)
                        c.energy = 3f;
                    else
                    {
                        // That previous cell keeps its energy when it becomes a totem.
                        Cell oldCell = GetCellAtPosition(oldPos);

                        if (oldCell != null)
                            SetCell(oldCell, Cell.eType.Totem);

                        if(menu.GetState() == MenuManager.eState.Gameplay)
                        {
                            //look back at the previous cell on teleport
                            var plr = player.GetComponent<AnnwnFirstPersonController>();

                            if(plr != null)
                            {
                                var v = GetGroundPos(oldCell);
                                // Aims the view at head height, 1.8 above the old cell's stacked
                                // ground.
                                v.y += 0.6f + 1.2f;
                                plr.LookAt(v);
                                plr.gameObject.BroadcastMessage("OnTeleport");
                            }

                            var playerEnergy = menu.playerPicker.GetEnergy();

                            // Tops energy up to exactly 1, so 0.3 becomes 1.
                            if (playerEnergy < 1f) //positive control pulse: if they're very low energy, give them a boost on teleport
                                menu.playerPicker.AdjustEnergy(1f - playerEnergy);
                        }
                    }

                    break;

                case Cell.eType.Watchman:
                    if (init)
                        c.energy = 5f;

                    c.occupier = Spawn(Cell.eType.Watchman, GetGroundPos(c), Quaternion.identity, gameObject.transform);

                    break;

                case Cell.eType.Hunter:
                    if (init)
                        c.energy = 5f;

                    c.occupier = Spawn(Cell.eType.Hunter, GetGroundPos(c), Quaternion.identity, gameObject.transform);

                    break;

                case Cell.eType.Hound:
                    if (init)
                        c.energy = 3f;

                    c.occupier = Spawn(Cell.eType.Hound, GetGroundPos(c), Quaternion.identity, gameObject.transform);

                    break;

                case Cell.eType.Totem:
                    if (init)
                        c.energy = 3f;

                    if (doVisuals)
                        c.occupier = Spawn(Cell.eType.Totem, GetGroundPos(c), Quaternion.identity, gameObject.transform);

                    // Totem progress counts from energy 2, tree progress from 1 and sapling
                    // progress from 0, so a fresh totem at 3, a tree at 2 and a sapling at 1 each
                    // show the last frame of their stage.
                    SetAnimProgress(c, c.energy - 2f);
                    break;

                case Cell.eType.Tree:
                    if (init)
                        c.energy = 2f;

                    if (doVisuals)
                        c.occupier = Spawn(Cell.eType.Totem, GetGroundPos(c), quat, gameObject.transform); //update visual only

                    SetAnimProgress(c, c.energy - 1f);
                    break;

                case Cell.eType.Sapling:
                    if (init)
                        c.energy = 1f;

                    if (doVisuals)
                        c.occupier = Spawn(Cell.eType.Totem, GetGroundPos(c), quat, gameObject.transform); //update visual only

                    SetAnimProgress(c, c.energy);
                    break;

                case Cell.eType.Rock:
                    if (init)
                        c.energy = 1f;

                    var index = Random.Range(0, themes[themeIndex].rocks.Length);
                    c.occupier = Spawn(Cell.eType.Rock, GetGroundPos(c), quat, gameObject.transform);
                    break;

                case Cell.eType.Obelisk:
                    if (init)
                        c.energy = 1f;

                    c.occupier = Spawn(Cell.eType.Obelisk, GetGroundPos(c), quat, gameObject.transform);
                    break;

                case Cell.eType.Cairn:
                    if (init)
                        c.energy = 1f;

                    c.occupier = Spawn(Cell.eType.Cairn, GetGroundPos(c), quat, gameObject.transform);
                    break;


                case Cell.eType.Null:
                    if (init)
                        c.energy = 0f;
                    break;

                default:
                    UnityEngine.Debug.LogError("Unhandled type!");
                    break;
            }

            // UpdateCellVisuals may call SetCell again to reclassify the cell by its energy.
            if(c.type != Cell.eType.Null)
                UpdateCellVisuals(c);
        }
    }

    //returns amount actually fed
    public float FeedCell(Cell c, float feedAmount)
    {
        Vector3 pos;

        // Only the four plant-stage types, obelisks and cairns accept energy; every other type
        // returns 0.
        switch (c.type)
        {
            case Cell.eType.Null:
            case Cell.eType.Totem:
            case Cell.eType.Tree:
            case Cell.eType.Sapling:
                pos = GetGroundPosPure(c);
                float before = c.energy;

                c.energy += feedAmount;

                // A ripple fires on the call that carries energy upward across 0.5, 1.5 or 2.5,
                // the midpoints where UpdateCell's rounding changes stage; feeding 0.2 to a cell
                // at 1.4 fires once.
                if (c.energy > 0.5f && before < 0.5f)
                    menu.fx.TriggerOneShot(Cell.eType.fxThresholdRipple, pos, Quaternion.identity, gameObject.transform);

                if (c.energy > 1.5f && before < 1.5f)
                    menu.fx.TriggerOneShot(Cell.eType.fxThresholdRipple, pos, Quaternion.identity, gameObject.transform);

                if (c.energy > 2.5f && before < 2.5f)
                {
                    menu.fx.TriggerOneShot(Cell.eType.fxThresholdRipple, pos, Quaternion.identity, gameObject.transform);
                    menu.SetTutorialComplete(TutorialMessage.eTip.Upgrade123);
                }

                if (c.energy > 3.5f)
                {
                    menu.SetTutorialComplete(TutorialMessage.eTip.StackRocks);
                }

                // Marks the cell touched, which holds off the easing while feeding continues.
                UpdateCell(c);
                // Returns before minus after, so a positive feedAmount gives a negative value of
                // the same size.
                return before - c.energy;

            case Cell.eType.Obelisk:
            case Cell.eType.Cairn:
                float energyBefore = c.energy;

                c.energy += feedAmount;

                UpdateCell(c);

                // Past 2 energy, the cell is cleared to Null with init; for an obelisk this shows
                // the lore through SetCell, and feeding input is then locked.
                if (c.energy > 2f)
                {
                    SetCell(c, Cell.eType.Null, true);
                    menu.playerPicker.LockInputFeeding(); //release lock when we let go of the button
                }

                return energyBefore - c.energy;

            default:
                return 0f; //empty, strong for example
        }
    }

    //returns amount actually removed
    public float DrainCell(Cell c, float drainAmount)
    {
        if (c.energy <= 0)
            return 0f;

        float ret = 0f;

        // The player's cell drains the picker's energy instead of the cell's.
        if (c.type == Cell.eType.Player)
            ret = menu.playerPicker.DrainEnergy(drainAmount);
        else
        {
            float before = c.energy;
            // No floor at zero; a cell that goes to zero or below is turned to Null by
            // UpdateCellVisuals.
            c.energy -= drainAmount;
            ret = before - c.energy;
        }

        UpdateCell(c);

        return ret;
    }

    public void Update()
    {
        if (activeCells == null)
            return;

        // Walks backward so removing the current entry does not skip the next one; touchCells is
        // false, so the easing is not held off.
        for(int idx = activeCells.Count - 1; idx >= 0; idx --)
        {
            if(UpdateCell(activeCells[idx], false))
                activeCells.Remove(activeCells[idx]);
        }
    }

    public float GetTotemStackHeight(float energy)
    {
        // Energy below 3 gives 0, and energy 3.x gives only curve(x) times 0.3. Energy 5.5 gives
        // two full steps (0.3 + 0.285) plus curve(0.5) times 0.27075.
        float fraction = energy - Mathf.Floor(energy);
        int idx_n = (int)Mathf.Floor(energy - 3);

        if (idx_n < 0)
            return 0;

        float start = 0;
        float bh = rockStepHeight;
        while (idx_n > 0)
        {
            idx_n--;
            start += bh;
            bh *= 0.95f;
        }

        return start + rockStepCurve.Evaluate(fraction) * bh;
    }

    //take energy and update this
    public void UpdateCellVisuals(Cell c)
    {
        Vector3 pos = GetGroundPos(c);

        //reverse engineer the value back into an integer + remainder
        float rem = c.energy - Mathf.Floor(c.energy);

        float weight = 1f;
        float weightGlow = 0f;

        // Zero or negative energy empties the cell and despawns its occupier.
        if (c.energy <= 0)
            SetCell(c, Cell.eType.Null);
        else if (c.type == Cell.eType.Watchman || c.type == Cell.eType.Hunter)
        {
            c.occupier.transform.position = pos + Vector3.up * Mathf.Max(0f, c.energy - 1f) * rockStepHeight;
            weight = Mathf.Min(1f, c.energy);
        }
        else if (c.type == Cell.eType.Hound)
        {
            // Scale is 0.8 at energy 1 or below and 1.0 at energy 3.
            c.occupier.transform.localScale = Vector3.one * (0.8f + (0.2f * (Mathf.Max(0f, c.energy - 1f)) * 0.5f));
            weight = Mathf.Min(1f, c.energy);
        }
        else if (c.type == Cell.eType.Obelisk)
        {
            weight = Mathf.Min(1f, c.energy);
            // Obelisks and cairns dissolve in below energy 1 and glow above it.
            weightGlow = Mathf.Max(c.energy - 1f, 0f);
        }
        else if (c.type == Cell.eType.Cairn)
        {
            weight = Mathf.Min(1f, c.energy);
            weightGlow = Mathf.Max(c.energy - 1f, 0f);
        }
        else if (c.type == Cell.eType.Player)
        {
            c.occupier.transform.position = pos;
            weight = 1f;
        }
        else if (c.energy < 1f)
        {
            // Any other type, including an empty Null cell that has been fed, is reclassified by
            // energy; feeding an empty cell to 0.3 spawns a sapling at 30% growth.
            SetCell(c, Cell.eType.Sapling);
            weight = rem;
        }
        else if (c.energy < 2f)
        {
            SetCell(c, Cell.eType.Tree);
            weight = rem;
        }
        else
        {
            SetCell(c, Cell.eType.Totem);

            // Between 2 and 3 the totem grows with the remainder; from 3 up it stays fully grown
            // and rises by stack height instead.
            if (c.energy < 3)
                weight = rem;
            else
                weight = 1f;

            c.occupier.transform.position = pos;
        }

        // Plant stages drive animation; every other type sets the dissolve value, and SetDissolve
        // ignores a null occupier.
        switch (c.type)
        {
            case Cell.eType.Totem:
            case Cell.eType.Tree:
            case Cell.eType.Sapling:
                SetAnimProgress(c, weight);
                break;

            default:
                SetDissolve(c.occupier, weight, weightGlow);
                break;
        }
    }

    //returns true if cell can be deactivated; energy has been consumed
    public bool UpdateCell(Cell c, bool touchCells = true)
    {
        //we know this is active because it's getting updated
        if (!activeCells.Contains(c))
            activeCells.Add(c);

        if (touchCells)
            c.touchedTicker = 2;

        // Mathf.RoundToInt rounds halves to the even integer, so 2.5 settles at 2 and 3.5 settles
        // at 4.
        float rounded = Mathf.RoundToInt(c.energy);

        //wait until player or hound isn't feeding to update visuals w/ slow smooth transition
        if (c.touchedTicker <= 0)
            c.energy = Mathf.MoveTowards(c.energy, rounded, Time.deltaTime * 3f);
        else
            c.touchedTicker--;

        UpdateCellVisuals(c);

        //if we're at integer threshold, we don't have to keep updating this cell
        if (rounded == c.energy)
            return true;

        return false;
    }

    //used by hounds why not players? can't go up levels for example
    //a more robust test would involve raycasting cylinders, but the vertical rays only - in individual chunks - is good enough for now
    public enum eLOS
    {
        Clear,          //totally in view
        PartialCover,   //can see head but not feet
        Hidden,         //can't see either
    }

    public eLOS TestLineOfSight(Vector3 lookPos, Cell c)
    {

        //test bottom half
        Vector3 aimPoint = GetGroundPosPure(c);
        // The first ray aims at the cell's ground and counts as clear if it hits nothing, hits the
        // cell's occupier, or hits a point inside the same grid cell.
        Vector3 dir = aimPoint - lookPos;
        if (Physics.Raycast(lookPos, dir, out RaycastHit hit, dir.magnitude))
        {
            if (c.occupier != null && hit.transform == c.occupier.transform)
            {
                return eLOS.Clear;
            }
            else if (GetCellAtPosition(hit.point) == c)
            {
                return eLOS.Clear;
            }
            else if (c.energy > 3.1f)
                Debug.Log("Hit " + hit.transform.name);
        }
        else
            return eLOS.Clear;
        
        //test top half
        aimPoint += Vector3.up * (1.8f + (c.energy - 3) * rockStepHeight); //add height to check for these updated cells, but don't do so int he other check
        // The second ray aims 1.8 above the ground, plus 0.3 per unit of energy above 3, to cover
        // stacked totems.
        dir = aimPoint - lookPos;

        if (Physics.Raycast(lookPos, dir, out hit, dir.magnitude))
        {
            if (c.occupier != null && hit.transform == c.occupier.transform)
            {
                return eLOS.PartialCover;
            }
            else if (GetCellAtPosition(hit.point) == c)
            {
                return eLOS.PartialCover;
            }
        }
        else
            return eLOS.PartialCover;

        return eLOS.Hidden;
    }

    public Cell ScanForEmptyCell(float minHeight = -9999f, float maxHeight = 9999f)
    {
        //100 tries
        Cell c = null;
        Vector3 pos = Vector3.zero;
        // Tries 100 random cells, then scans every cell in order; a match must be flat, hold zero
        // energy, and lie strictly between the height bounds.
        for (int idx = 0; idx < 100; idx++)
        {
            int x = UnityEngine.Random.Range(0, size);
            int y = UnityEngine.Random.Range(0, size);

            pos.x = x;
            pos.z = y;

            c = GetCellAtPosition(pos);
            var v = GetGroundPosPure(c);

            if (c != null)
            {
                if (c.flat && c.energy == 0f && v.y > minHeight && v.y < maxHeight)
                    return c;
            }
        }

        //otherwise get all
        for (int x = 0; x < size; x++)
        {
            for (int y = 0; y < size; y++)
            {
                pos.x = x;
                pos.z = y;

                c = GetCellAtPosition(pos);
                var v = GetGroundPosPure(c);

                if (c != null)
                {
                    if (c.flat && c.energy == 0f && v.y > minHeight && v.y < maxHeight)
                        return c;
                }
            }
        }

        UnityEngine.Debug.LogError("Failed to find free cell!");
        return null;
    }

    //search square rings around the target for a cell that is within both height limits, flat, energy == 0
    public Cell ScanForEmptyCellNearby(float minHeight, float maxHeight, Vector3 target, float range, bool testLOS)
    {
        Cell c = null;

        var targetCell = GetCellAtPosition(target);
        // Ring r holds the cells whose larger axis offset from the target is exactly r. Rings run
        // from 2 to 39, so adjacent cells are never chosen.
        for(int ring = 2; ring < 40; ring ++)
        {
            for(int x = (int)target.x - (ring); x <= (int)target.x + (ring); x ++)
            {
                if (x < 0 || x >= size)
                    continue;

                var hdx = x - (int)target.x;
                if(hdx < 0)
                    hdx *= -1;

                for(int y = (int)target.z - (ring); y <= (int)target.z + (ring); y ++)
                {
                    if (y < 0 || y >= size)
                        continue;

                    var hdy = y - (int)target.z;

                    if (hdy < 0)
                        hdy *= -1;

                    // Skips the interior of the square, which earlier rings already covered.
                    if (hdx < ring && hdy < ring)
                        continue;

                    c = GetCellAtPosition(x, y);

                    if (c != null)
                    {
                        var v = GetGroundPosPure(c);

                        if (c.flat && c.energy == 0f && v.y > minHeight && v.y < maxHeight)
                        {
                            if (testLOS)
                            {
                                // Checks sight from eye height on the candidate toward the target
                                // cell, and accepts only Clear.
                                Vector3 pos = v + Vector3.up * 1.8f;
                                if (TestLineOfSight(pos, targetCell) == eLOS.Clear)
                                    return c;
                            }
                            else
                                return c;
                        }
                    }
                }
            }
        }

        return null;
    }

    //helper
    void SetDissolve(GameObject go, float weight, float weightGlow)
    {
        if (go == null)
            return;

        // Sets _SliceAmount on every material and recurses into children, so the whole hierarchy
        // dissolves together.
        MeshRenderer mr = go.GetComponent<MeshRenderer>();

        if(mr != null)
        {
            for (int idx = 0; idx < mr.materials.Length; idx++)
                mr.materials[idx].SetFloat("_SliceAmount", weight);
        }

        // Only a positive glow scales the highlight to four times the glow and shows it; a glow of
        // 0 leaves the highlight as it is.
        if(weightGlow > 0f)
        {
            var pickable = go.GetComponent<PickableObject>();
            if(pickable)
            {
                if(pickable.highlightObj)
                {
                    pickable.highlightObj.transform.localScale = Vector3.one * weightGlow * 4f;
                    pickable.highlightObj.SetActive(true);
                }
            }
        }

        for (int idx = 0; idx < go.transform.childCount; idx++ )
            SetDissolve(go.transform.GetChild(idx).gameObject, weight, weightGlow);
    }

    void SetAnimProgress(Cell c, float weight)
    {
        // Maps growth onto one clip of 216 frames: sapling 0 to 68, tree 68 to 142, and totem 142
        // to 216 through a curve. A tree at weight 0.5 gives frame 105, which normalizes to 0.486.
        float time = 0;
        float delta = 0;

        //lerp INSIDE, since we have to max 0 and 3...
        switch (c.type)
        {
            case Cell.eType.Totem:
                //73, 142
                //216
                time = 142f + menu.totemAnimTweak.Evaluate(weight) * (216f - 142f);
                // Totems get a FacePlayer delta of 90, and all other types get 0.
                delta = 90f;
                break;

            case Cell.eType.Tree:
                //0 - 68
                //68 - 142
                time = 68f + weight * (142f - 68f);
                break;

            case Cell.eType.Sapling:
                time = 0 + weight * 68f;
                break;

            default:
                Debug.LogError("Wrong type to set anim progress on");
                break;
        }

        time /= 216f;

        var fp = c.occupier.GetComponent<FacePlayer>();
        if (fp)
            fp.delta = delta;

        var accessor = c.occupier.GetComponent<AnimatorAccessor>();
        if (accessor)
            accessor.SetProgress(time);
    }

    public Cell GetCellAtPosition(Vector3 p)
    {
        if (cells == null)
            return null;

        // Reads x and z directly without the island offset, whose x and z stay at 0. The cast
        // truncates toward zero, so -0.5 maps to column 0.
        int x = (int)p.x;
        int y = (int)p.z;

        if (x < 0 || y < 0 || x >= size || y >= size)
            return null;

        return cells[y * size + x];
    }

    public Cell GetCellAtPosition(int x, int y)
    {
        if (cells == null)
            return null;

        if (x < 0 || y < 0 || x >= size || y >= size)
            return null;

        return cells[y * size + x];
    }

    public Cell GetCellAtIndex(int n)
    {
        if (cells == null)
            return null;

        // n is z*size + x; returns null at or beyond size*size.
        if (n >= size * size)
            return null;

        return cells[n];
    }
}
