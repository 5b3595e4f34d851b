// Stand-in for the game's classes that the plug-in uses: plain holders of the fields it reads.
using System.Runtime.CompilerServices;
using UnityEngine;

public class Hud : MonoBehaviour
{
    public static Hud instance;
    public Text m_staminaText;
}

public class Player : MonoBehaviour
{
    public static Player m_localPlayer;
    public float m_health = 25f;
    public GameObject m_placementGhost;
    public Piece m_selectedPiece;
    public bool IsDead() => m_health <= 0f;
    public Piece GetSelectedPiece() => m_selectedPiece;
}

public class Piece : MonoBehaviour { }

public class Beehive : MonoBehaviour
{
    public Transform m_coverPoint;
    public float m_maxCover = 0.25f;
    // Not inlined, so that a Harmony patch on it is seen by every caller.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public string GetHoverText() => gameObject.name;
}
