using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace NeonArsenal;

/// <summary>
/// The flying wave of an air slash, on the slash prefab. Its children are a visual, a light
/// and a hurt object. It moves forward and grows a little while flying, damages each enemy on
/// its way once, and fades out when it reaches its range or something blocks it.
/// </summary>
public class AirSlashProjectile : MonoBehaviour
{
    // Child names of the slash prefab
    internal const string VisualName = "Visual";
    internal const string LightName = "Light";
    internal const string HurtName = "Hurt";
    private const float FadeTime = 0.18f;

    private static readonly AccessTools.FieldRef<EnemyParent, Enemy?> ParentEnemy =
        AccessTools.FieldRefAccess<EnemyParent, Enemy?>("Enemy");
    private static readonly AccessTools.FieldRef<Enemy, EnemyHealth?> EnemyHealthRef =
        AccessTools.FieldRefAccess<Enemy, EnemyHealth?>("Health");
    /// <summary>
    /// Shared by all waves. Each capsule query sees at most 64 colliders, and any beyond that are
    /// not reported.
    /// </summary>
    private static readonly Collider[] Hits = new Collider[64];

    private Transform? _visual;
    private Light? _light;
    private GameObject? _hurt;
    private float _lightIntensity;
    /// <summary>
    /// Negative while flying. Otherwise it is the fade time left.
    /// </summary>
    private float _fade = -1f;

    private float _speed;
    private float _range;
    private float _travelled;
    /// <summary>
    /// Each enemy is damaged at most once per wave, across both checks and all frames.
    /// </summary>
    private readonly HashSet<EnemyParent> _hit = new();
    private int _wallMask;

    private const float HitRadius = 0.9f;

    private void Start()
    {
        _visual = transform.Find(VisualName);
        var l = transform.Find(LightName);
        if (l != null)
        {
            _light = l.GetComponent<Light>();
        }
        if (_light != null)
        {
            _lightIntensity = _light.intensity;
        }
        var h = transform.Find(HurtName);
        if (h != null)
        {
            _hurt = h.gameObject;
            _hurt.SetActive(true);
        }
        _speed = Plugin.AirSlashSpeed.Value;
        _range = Plugin.AirSlashRange.Value;
        // Only layers that block vision stop the wave.
        _wallMask = SemiFunc.LayerMaskGetVisionObstruct();
    }

    private void Update()
    {
        if (_fade >= 0f)
        {
            _fade -= Time.deltaTime;
            // k falls from 1 to 0 over FadeTime (0.18 s).
            float k = Mathf.Clamp01(_fade / FadeTime);
            if (_visual != null)
            {
                // Only x and z shrink. The full height is kept.
                _visual.localScale = new Vector3(k, 1f, k); // Closes at mid height
            }
            if (_light != null)
            {
                _light.intensity = _lightIntensity * k;
            }
            if (_fade <= 0f)
            {
                Destroy(gameObject);
            }
            // A fading wave neither moves nor checks for hits.
            return;
        }

        float step = _speed * Time.deltaTime;

        // Something that blocks vision in the way: fade out there
        if (Physics.Raycast(transform.position, transform.forward, step + 0.3f, _wallMask,
            QueryTriggerInteraction.Ignore))
        {
            BeginFade();
            return;
        }

        Vector3 from = transform.position;
        transform.position += transform.forward * step;
        _travelled += step;
        // Sweeps from the old to the new position, so a fast wave cannot skip enemies between
        // frames.
        HitEnemies(from, transform.position);
        // Grows a little while flying
        transform.localScale = Vector3.one * Mathf.Lerp(1f, 1.3f, _travelled / _range);

        if (_travelled >= _range)
        {
            BeginFade();
        }
    }

    private void HitEnemies(Vector3 from, Vector3 to)
    {
        // Enemies are the master client's business: Health.Hurt / the AI run there
        if (!SemiFunc.IsMasterClientOrSingleplayer())
        {
            return;
        }
        try
        {
            // 1) colliders along the path, triggers included
            Vector3 lift = Vector3.up * 0.5f;
            // Two capsules 0.5 m above and below the path, each with a radius of 0.9 m.
            for (int c = 0; c < 2; c++) // height pair: above and below the stroke
            {
                Vector3 off = c == 0 ? lift : -lift;
                // ~0 checks all layers.
                int n = Physics.OverlapCapsuleNonAlloc(from + off, to + off, HitRadius, Hits, ~0, QueryTriggerInteraction.Collide);
                for (int i = 0; i < n; i++)
                {
                    Collider? col = Hits[i];
                    if (col == null)
                    {
                        continue;
                    }
                    var parent = col.GetComponentInParent<EnemyParent>();
                    if (parent != null)
                    {
                        Damage(parent);
                    }
                }
            }

            // 2) proximity: the spawned enemies that were not hit yet are also checked by the
            // horizontal distance of their center to the wave.
            if (EnemyDirector.instance == null || EnemyDirector.instance.enemiesSpawned == null)
            {
                return;
            }
            // Also catches enemies whose colliders the capsules did not report.
            foreach (EnemyParent parent in EnemyDirector.instance.enemiesSpawned)
            {
                if (parent == null || _hit.Contains(parent))
                {
                    continue;
                }
                Enemy? e = ParentEnemy(parent);
                if (e == null || !e.gameObject.activeInHierarchy)
                {
                    continue;
                }
                Vector3 p = (e.CenterTransform != null ? e.CenterTransform.position : e.transform.position) - to;
                // Enemies more than 2.5 m above or below the wave are skipped.
                if (Mathf.Abs(p.y) > 2.5f)
                {
                    continue; // Different floor
                }
                p.y = 0f;
                // Hits enemies whose centre is within 1.3 m horizontally of the wave's current
                // position.
                if (p.magnitude <= 1.3f)
                {
                    Damage(parent);
                }
            }
        }
        catch (System.Exception e)
        {
            Plugin.Log.LogDebug("Air slash hit check failed: " + e.Message);
        }
    }

    private void Damage(EnemyParent parent)
    {
        // The enemy is recorded before the health lookup, so one without health is not looked up
        // again.
        if (!_hit.Add(parent))
        {
            return;
        }
        Enemy? enemy = ParentEnemy(parent);
        EnemyHealth? health = enemy != null ? EnemyHealthRef(enemy) : null;
        if (health == null)
        {
            return;
        }
        health.Hurt(Plugin.AirSlashDamage.Value, transform.forward);
        Plugin.Log.LogInfo($"Air slash hit {parent.name} for {Plugin.AirSlashDamage.Value}.");
    }

    private void BeginFade()
    {
        _fade = FadeTime;
        if (_hurt != null)
        {
            // HitEnemies is not reached either, because Update returns early while fading.
            _hurt.SetActive(false); // No damage anymore while disappearing
        }
    }
}
