// Stand-in for Photon PUN's network state and RPCs (Photon.Pun), for this one client: there is no
// server, so an RPC to all runs on this client alone. Only the members the mod and the example call.
using System;
using System.Linq;
using System.Reflection;
using Photon.Realtime;
using UnityEngine;

namespace Photon.Pun;

public static class PhotonNetwork
{
    public static Room? CurrentRoom { get; private set; }
    public static Player LocalPlayer { get; } = new();
    public static bool InRoom => CurrentRoom != null;
    public static bool IsMasterClient => LocalPlayer.IsMasterClient;

    /// <summary>The stand-in's own: puts this client into a room, or out of it with null.</summary>
    public static void SetRoom(Room? room) => CurrentRoom = room;
}

public enum RpcTarget { All }

[AttributeUsage(AttributeTargets.Method)]
public class PunRPC : Attribute
{
}

public readonly struct PhotonMessageInfo
{
    public PhotonMessageInfo(Player sender)
    {
        Sender = sender;
    }

    public Player Sender { get; }
}

public class PhotonView : MonoBehaviour
{
    /// <summary>
    /// Invokes the [PunRPC] methods of that name on this object's components, sent by the local
    /// player; a method whose last parameter is a PhotonMessageInfo gets one.
    /// </summary>
    public void RPC(string methodName, RpcTarget target, params object[] parameters)
    {
        var info = new PhotonMessageInfo(PhotonNetwork.LocalPlayer);
        foreach (MonoBehaviour component in gameObject._components.OfType<MonoBehaviour>().ToList())
        {
            foreach (MethodInfo m in component.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                if (m.Name != methodName || !m.IsDefined(typeof(PunRPC)))
                {
                    continue;
                }
                bool wantsInfo = m.GetParameters().LastOrDefault()?.ParameterType == typeof(PhotonMessageInfo);
                m.Invoke(component, wantsInfo ? parameters.Append(info).ToArray() : parameters);
            }
        }
    }
}
