// Stand-in for the host game's classes that the mod names (global namespace, as the game has
// them): plain holders of the fields the mod reads, with the game's rules only where the mod
// relies on them. Only the members the mod and the example call.
using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;

public static class SemiFunc
{
    /// <summary>The stand-in's own: walls are on the Default layer (0) here; enemies stand on others.</summary>
    public const int VisionObstructLayer = 0;

    /// <summary>A game played in a room; singleplayer runs without one.</summary>
    public static bool IsMultiplayer() => PhotonNetwork.InRoom;

    public static bool IsMasterClientOrSingleplayer() => !IsMultiplayer() || PhotonNetwork.IsMasterClient;

    /// <summary>True for an RPC that the master client sent, and always in singleplayer.</summary>
    public static bool MasterOnlyRPC(PhotonMessageInfo info) => !IsMultiplayer() || info.Sender.IsMasterClient;

    public static LayerMask LayerMaskGetVisionObstruct() => 1 << VisionObstructLayer;
}

public class PhysGrabObject : MonoBehaviour
{
    public bool grabbed;
    public List<PhysGrabber> playerGrabbing = new();
}

public class PhysGrabber : MonoBehaviour
{
    public PlayerAvatar? playerAvatar;
}

public class PlayerAvatar : MonoBehaviour
{
    public Transform? playerTransform;
}

/// <summary>Plays nothing: there is no audio here.</summary>
public class Sound
{
    public void Play(Vector3 position)
    {
    }
}

public class ItemMelee : MonoBehaviour
{
    public Sound? soundSwing;

    /// <summary>Empty here; the mod's patch follows it.</summary>
    private void Start()
    {
    }
}

/// <summary>An enemy's root object. The mod reads 'Enemy' here and 'Health' on Enemy by reflection, by these names.</summary>
public class EnemyParent : MonoBehaviour
{
    public Enemy? Enemy;
}

public class Enemy : MonoBehaviour
{
    public Transform? CenterTransform;
    public EnemyHealth? Health;
}

public class EnemyHealth : MonoBehaviour
{
    public int health = 100;

    public void Hurt(int damage, Vector3 hurtDirection) => health -= damage;
}

public class EnemyDirector : MonoBehaviour
{
    public static EnemyDirector? instance;
    public List<EnemyParent> enemiesSpawned = new();

    private void Awake() => instance = this;
}
