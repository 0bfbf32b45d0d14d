// Stand-in for Photon's room and player classes (Photon.Realtime). There is no server here: a room
// is an object in this process, and setting its properties merges them at once. Only the members
// the mod and the example call.
using ExitGames.Client.Photon;
using Photon.Pun;

namespace Photon.Realtime;

public class Player
{
    public bool IsMasterClient => PhotonNetwork.CurrentRoom?.MasterClient == this;
}

public class Room
{
    public Room(Player masterClient)
    {
        MasterClient = masterClient;
    }

    /// <summary>Settable here, the stand-in's own: the host leaving hands the room to another player.</summary>
    public Player MasterClient { get; set; }

    public Hashtable CustomProperties { get; } = new();

    public bool SetCustomProperties(Hashtable propertiesToSet)
    {
        foreach (var (key, value) in propertiesToSet)
        {
            CustomProperties[key] = value;
        }
        return true;
    }
}
