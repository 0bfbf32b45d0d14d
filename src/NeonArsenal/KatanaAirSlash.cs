using HarmonyLib;
using Photon.Pun;
using UnityEngine;

namespace NeonArsenal;

/// <summary>
/// Air slash: when the held katana's tip is swung quickly and mostly straight down, a wave
/// (the slash prefab) is sent along the ground, away from the player in the direction of the tip.
/// Each katana has a cooldown between two waves. Swings are only detected on the master client
/// (or in singleplayer); in multiplayer the wave is spawned on every client through an RPC.
/// </summary>
public class KatanaAirSlash : MonoBehaviour
{
    private PhotonView _photonView = null!;
    private PhysGrabObject _physGrabObject = null!;
    private ItemMelee _melee = null!;
    private Transform? _tip;

    private Vector3 _prevTip;
    private bool _hasPrev;
    private float _cooldown;

    private void Awake()
    {
        _photonView = GetComponent<PhotonView>();
        _physGrabObject = GetComponent<PhysGrabObject>();
        _melee = GetComponent<ItemMelee>();
        _tip = transform.Find("Katana Visual/Tip");
    }

    private void FixedUpdate()
    {
        if (_tip == null || _physGrabObject == null || !Plugin.AirSlashEnabled.Value)
        {
            return;
        }
        if (_cooldown > 0f)
        {
            // Counts down on every client, because SpawnSlash sets the cooldown wherever the wave
            // appears.
            _cooldown -= Time.fixedDeltaTime;
        }
        if (!SemiFunc.IsMasterClientOrSingleplayer())
        {
            return;
        }
        if (!_physGrabObject.grabbed || _physGrabObject.playerGrabbing.Count == 0)
        {
            // Prevents a velocity being computed from a stale tip position when the katana is
            // grabbed again.
            _hasPrev = false; // No tracking while nobody holds it
            return;
        }
        Vector3 tip = _tip.position;
        if (_hasPrev && _cooldown <= 0f)
        {
            // Tip speed per physics step. Example: 0.1 m down in a 0.02 s step gives vel.y = -5
            // m/s.
            Vector3 vel = (tip - _prevTip) / Time.fixedDeltaTime;
            // Fast and mostly straight downwards (not swinging diagonally: vertical >= 60% of the speed)
            bool down = vel.y < -Plugin.AirSlashSwingSpeed.Value;
            // Holds when the swing is within about 53 degrees of straight down (cos 53° ≈ 0.6).
            bool mostlyVertical = -vel.y > vel.magnitude * 0.6f;
            if (down && mostlyVertical)
            {
                Fire(tip);
            }
        }
        _prevTip = tip;
        _hasPrev = true;
    }

    private void Fire(Vector3 tip)
    {
        _cooldown = Plugin.AirSlashCooldown.Value;

        // Direction from the player to the tip, on the ground
        Vector3 playerPos = transform.position;
        // Only the first grabber decides the direction.
        PhysGrabber? grabber = _physGrabObject.playerGrabbing[0];
        if (grabber != null && grabber.playerAvatar != null)
        {
            Transform? pt = grabber.playerAvatar.playerTransform;
            playerPos = pt != null ? pt.position : grabber.playerAvatar.transform.position;
        }
        Vector3 dir = tip - playerPos;
        dir.y = 0f;
        // Tip is less than 0.1 m from the player horizontally, so its direction is unreliable.
        if (dir.sqrMagnitude < 0.01f)
        {
            dir = transform.forward; // Katana pointed straight up/down: slash straight on
            dir.y = 0f;
        }
        // The katana's forward axis can also be vertical; then a fixed world direction is used.
        if (dir.sqrMagnitude < 0.0001f)
        {
            dir = Vector3.forward;
        }
        dir.Normalize();
        // Starts 0.9 m above the player's position and 0.8 m ahead of it.
        Vector3 pos = new Vector3(playerPos.x, playerPos.y + 0.9f, playerPos.z) + dir * 0.8f;

        if (SemiFunc.IsMultiplayer() && _photonView != null)
        {
            // RpcTarget.All includes the sender, so the master spawns its own wave through this
            // RPC too.
            _photonView.RPC("AirSlashRPC", RpcTarget.All, pos, dir);
        }
        else
        {
            SpawnSlash(pos, dir);
        }
    }

    [PunRPC]
    private void AirSlashRPC(Vector3 pos, Vector3 dir, PhotonMessageInfo info)
    {
        // Only RPCs sent by the master client spawn a wave.
        if (!SemiFunc.MasterOnlyRPC(info))
        {
            return;
        }
        SpawnSlash(pos, dir);
    }

    private void SpawnSlash(Vector3 pos, Vector3 dir)
    {
        _cooldown = Plugin.AirSlashCooldown.Value;
        if (Plugin.SlashPrefab == null)
        {
            return;
        }
        UnityEngine.Object.Instantiate(Plugin.SlashPrefab, pos, Quaternion.LookRotation(dir, Vector3.up));
        // The melee weapon's swing sound at the wave's start
        try
        {
            if (_melee != null && _melee.soundSwing != null)
            {
                _melee.soundSwing.Play(pos);
            }
        }
        catch (System.Exception e)
        {
            Plugin.Log.LogDebug("Air slash sound failed: " + e.Message);
        }
    }
}
