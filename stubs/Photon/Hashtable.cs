// Stand-in for Photon's Hashtable (ExitGames.Client.Photon), which carries room properties.
using System.Collections.Generic;

namespace ExitGames.Client.Photon;

public class Hashtable : Dictionary<object, object>
{
}
