/*
 * Drives damage visuals for level targets. Each LevelTarget turns its health into a damageLevel
 * from 0 to 1, feeds it to its own copy of a damage material through the "_Mix" float, and passes
 * it on to its particle groups. Each LevelTargetParticleSystemGroup plays or stops its child
 * particle systems depending on whether that level falls inside its range. Each
 * LevelTargetParticleSystem shows one cell of a texture grid on its particles. ValueKey and
 * LevelStation only hold data.
 */
using UnityEngine;
using System.Collections.Generic;

public class ValueKey : MonoBehaviour
{
    public float Value;
    public float Time;
}

public class LevelStation : MonoBehaviour
{
    public List<LevelTarget> targets = new List<LevelTarget>();

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
    }
}

public class LevelTarget : MonoBehaviour, IHaveExplosion
{
    public float health = 200.0f;
    public float maxHealth = 200.0f;
    public Material damageMaterial;
    private Material damageMaterialInstance;
    public List<Collider> targetColliders = new List<Collider>();
    public float damageLevel;
    private GameObject[] materialObjs = new GameObject[0];
    private float prevDamageLevel = -1;
    private bool isInit;
    private float prevHealth;
    public List<LevelTargetParticleSystemGroup> particleGroups = new List<LevelTargetParticleSystemGroup>();

    public float DestroyBlastRadius = 2.0f;
    public float DestroyBlastDamage = 10.0f;

    internal bool hasExplosion;

    void SetMaterial()
    {
        if (isInit) {
            foreach (GameObject go in materialObjs) {
                go.renderer.material = damageMaterialInstance;
            }
        }
    }

    void Start()
    {
        // Damage visuals need both a material and at least one collider. Without them, Update
        // returns at once.
        if (damageMaterial != null & targetColliders.Count > 0) {
            isInit = true;
            // A copy per target lets each target show its own damage without changing the shared
            // material.
            damageMaterialInstance = (Material)GameObject.Instantiate(damageMaterial);
            damageMaterialInstance.name = this.name + "_DM";
            materialObjs = Level.FindChildrenWithComponent(this.transform, typeof(MeshRenderer));
            SetMaterial();
        }
    }

    void Update()
    {
        if (!isInit) {
            return;
        }

        // prevHealth starts at 0, so the first Update always computes damageLevel. For example,
        // health 150 of 200 gives 0.25.
        if (prevHealth != health) {
            prevHealth = health;
            float hlt = health / maxHealth;
            damageLevel = 1.0f - hlt;
        }

        // prevDamageLevel starts at -1, so the first level is always pushed to the shader and to
        // the groups.
        if (prevDamageLevel != damageLevel) {
            prevDamageLevel = damageLevel;
            damageMaterialInstance.SetFloat("_Mix", damageLevel);
            foreach (LevelTargetParticleSystemGroup ptg in particleGroups) {
                ptg.value = damageLevel;
            }
        }
    }

    public bool HasExplosion
    {
        get {
            return hasExplosion;
        }
        set {
            hasExplosion = value;
        }
    }
}

public class LevelTargetParticleSystem : MonoBehaviour
{
    public Material particleGridMaterial;
    private Material particleGridMaterialInstance;
    public int gridWidth = 1;
    public int gridHeight = 1;
    private int prevGridWidth = 1;
    private int prevGridHeight = 1;

    private int segmentX;
    private int segmentY;

    private float gws = 1;
    private float ghs = 1;
    private int segmentsCount = 1;

    public int segmentIndex;
    private int prevSegmentIndex;

    private bool matInstanceCreated;

    void UpdateMaterials()
    {
        if (particleGridMaterial == null) {
            return;
        }
        if (!matInstanceCreated) {
            particleGridMaterialInstance = (Material)GameObject.Instantiate(particleGridMaterial);
            this.particleSystem.renderer.material = particleGridMaterialInstance;
            matInstanceCreated = true;
        }
        // Cell offsets: x moves one cell width per column. y counts rows from the top because
        // texture offsets start at the bottom, so a row value r gives 1 - (r+1)*ghs; r = 0 on a
        // two-row grid gives 0.5, the upper half.
        float x = Misc.PhaseValue(segmentX, gridWidth) * gws;
        float y = 1.0f - (Misc.PhaseValue(segmentY, gridHeight) + 1) * ghs;
        particleGridMaterialInstance.mainTextureOffset = new Vector2(x, y);
    }

    void Start()
    {
        if (particleGridMaterial != null) {
            UpdateMaterials();
        }
    }

    void Update()
    {
        // Cell size is the reciprocal of the grid count. A 4x2 grid gives 0.25 by 0.5 and eight
        // segments.
        if (prevGridWidth != gridWidth || prevGridHeight != gridHeight) {
            prevGridWidth = gridWidth;
            prevGridHeight = gridHeight;
            gws = 1.0f / (float)gridWidth;
            ghs = 1.0f / (float)gridHeight;
            segmentsCount = gridWidth * gridHeight;
            if (matInstanceCreated) {
                particleGridMaterialInstance.mainTextureScale = new Vector2(gws, ghs);
            }
            UpdateMaterials();
        }

        if (prevSegmentIndex != segmentIndex) {
            prevSegmentIndex = Misc.PhaseValue(segmentIndex, segmentsCount);
            // The index is split row by row: index 5 in a grid 4 wide gives column 1, row 1.
            segmentX = segmentIndex % gridWidth;
            segmentY = (segmentIndex - segmentX) / gridWidth;
            UpdateMaterials();
        }

    }
}

public class LevelTargetParticleSystemGroup : MonoBehaviour
{
    public float startValue;
    public float value;
    public float endValue = 1.0f;
    private float prevValue;
    List<LevelTargetParticleSystem> particleSystems = new List<LevelTargetParticleSystem>();

    public void Play()
    {

        foreach (LevelTargetParticleSystem pt in particleSystems) {
            pt.particleSystem.time = 0.0f;
            pt.particleSystem.Play();
        }
    }

    public void Stop()
    {
        foreach (LevelTargetParticleSystem pt in particleSystems) {
            pt.particleSystem.Stop();
        }
    }

    void Start()
    {
        // Collects the child LevelTargetParticleSystem components and stops them, so they stay
        // idle until the group's value enters its range.
        particleSystems.Clear();
        GameObject[] gos = Level.FindChildrenWithComponent(this.transform, typeof(LevelTargetParticleSystem));
        foreach (GameObject go in gos) {
            LevelTargetParticleSystem pt = go.GetComponent<LevelTargetParticleSystem>();
            if (pt != null) {
                particleSystems.Add(pt);
                pt.particleSystem.playOnAwake = false;
                pt.particleSystem.Stop();
            }
        }
    }

    void Update()
    {
        if (prevValue != value) {
            prevValue = value;
            // The range includes both ends. With startValue 0.5 and endValue 1, a value of 0.6
            // plays and 0.25 stops. Play rewinds the systems, so each new value inside the range
            // restarts them.
            if (value >= startValue & value <= endValue) {
                Play();
            } else {
                Stop();
            }
        }
    }
}
