using NeonArsenal;
using Photon.Pun;
using UnityEngine;

namespace Example;

/// <summary>
/// The host game's part and no more: the loader's step, and a small level laid out and driven as
/// the game would: a player, the sword item, an enemy in the wave's path, one well beside it, and
/// a wall behind the first that blocks vision.
/// </summary>
public sealed class Level
{
    /// <summary>Enemies stand on a layer that does not block vision, so waves fly through them.</summary>
    private const int EnemyLayer = 1;

    public readonly GameObject Sword;
    public readonly GameObject Wall;
    public readonly EnemyParent NearEnemy;
    public readonly EnemyParent BesideEnemy;
    private readonly PhysGrabObject _grab;
    private readonly PhysGrabber _grabber;

    public Level()
    {
        Engine.UnloadScene();
        new GameObject("Enemy Director").AddComponent<EnemyDirector>();
        var player = new GameObject("Player");
        PlayerAvatar avatar = player.AddComponent<PlayerAvatar>();
        avatar.playerTransform = player.transform;
        _grabber = player.AddComponent<PhysGrabber>();
        _grabber.playerAvatar = avatar;

        // At chest height in front of the player, pointing forward (+Z), with its own look.
        Sword = new GameObject("Item Melee Sword");
        Sword.transform.position = new Vector3(0f, 1.2f, 0.4f);
        Sword.AddComponent<PhotonView>();
        _grab = Sword.AddComponent<PhysGrabObject>();
        Sword.AddComponent<ItemMelee>().soundSwing = new Sound();
        var look = new GameObject("Sword Mesh");
        look.transform.SetParent(Sword.transform, false);
        look.AddComponent<MeshRenderer>();

        NearEnemy = Enemy("Enemy Near", new Vector3(0f, 0f, 5f));
        BesideEnemy = Enemy("Enemy Beside", new Vector3(4f, 0f, 5f));
        Wall = new GameObject("Wall") { layer = SemiFunc.VisionObstructLayer };
        Wall.transform.position = new Vector3(0f, 1.5f, 8f);
        Wall.AddComponent<BoxCollider>().size = new Vector3(6f, 3f, 0.3f);
    }

    /// <summary>The waves in flight.</summary>
    public static int Waves => Object.FindObjectsOfType<AirSlashProjectile>().Length;

    /// <summary>The loader's step: a manager object kept across scenes, with the plugin added to it.</summary>
    public static Plugin LoadPlugin()
    {
        var manager = new GameObject("BepInEx_Manager");
        Object.DontDestroyOnLoad(manager);
        return manager.AddComponent<Plugin>();
    }

    /// <summary>A spawned enemy: its root with EnemyParent, a body with collider, Enemy and health.</summary>
    public static EnemyParent Enemy(string name, Vector3 position)
    {
        var root = new GameObject(name);
        root.transform.position = position;
        var body = new GameObject("Enemy") { layer = EnemyLayer };
        body.transform.SetParent(root.transform, false);
        BoxCollider box = body.AddComponent<BoxCollider>();
        box.center = new Vector3(0f, 1f, 0f);
        box.size = new Vector3(0.8f, 2f, 0.8f);
        Enemy enemy = body.AddComponent<Enemy>();
        enemy.Health = body.AddComponent<EnemyHealth>();
        EnemyParent parent = root.AddComponent<EnemyParent>();
        parent.Enemy = enemy;
        EnemyDirector.instance!.enemiesSpawned.Add(parent);
        return parent;
    }

    public static int Health(EnemyParent enemy) => enemy.Enemy!.Health!.health;

    public void GrabSword()
    {
        _grab.grabbed = true;
        _grab.playerGrabbing.Add(_grabber);
    }

    /// <summary>Moves the held sword at 'velocity' (m/s), one physics step a frame.</summary>
    public void Swing(Vector3 velocity, int steps = 3)
    {
        for (int i = 0; i < steps; i++)
        {
            Sword.transform.position += velocity * Time.fixedDeltaTime;
            Engine.Step(Time.fixedDeltaTime);
        }
    }

    /// <summary>Runs frames until no wave is left, at most 'seconds'; returns the furthest z a wave reached.</summary>
    public static float RunWaves(float seconds = 5f)
    {
        float furthest = float.MinValue;
        for (float t = 0f; t < seconds && Waves > 0; t += 1f / 60f)
        {
            foreach (AirSlashProjectile wave in Object.FindObjectsOfType<AirSlashProjectile>())
            {
                furthest = Mathf.Max(furthest, wave.transform.position.z);
            }
            Engine.Step(1f / 60f);
        }
        return furthest;
    }
}
