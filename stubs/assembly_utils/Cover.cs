// Stand-in for the game's cover check (assembly_utils): rays from a point, blocked by spherical
// obstacles that the host's part adds to Obstacles.
using System.Collections.Generic;
using UnityEngine;

public static class Cover
{
    public static readonly List<Vector3> Obstacles = new List<Vector3>();
    private const int Rays = 16;
    private const float RayLength = 5f, ObstacleRadius = 1f;

    // coverPercentage is the fraction (0..1) of the rays around the horizon that an obstacle blocks.
    public static void GetCoverForPoint(Vector3 startPos, out float coverPercentage, out bool underRoof, float offset)
    {
        var start = startPos + Vector3.up * offset;
        int blocked = 0;
        for (int i = 0; i < Rays; i++)
        {
            float angle = i * 2f * Mathf.PI / Rays;
            if (Blocked(start, new Vector3(Mathf.Cos(angle), 0f, Mathf.Sin(angle)))) blocked++;
        }
        coverPercentage = (float)blocked / Rays;
        underRoof = Blocked(start, Vector3.up);
    }

    // A ray is blocked where its closest point to an obstacle lies within the obstacle's radius.
    private static bool Blocked(Vector3 start, Vector3 direction) => Obstacles.Exists(obstacle =>
    {
        var toObstacle = obstacle - start;
        float along = Mathf.Clamp(toObstacle.x * direction.x + toObstacle.y * direction.y + toObstacle.z * direction.z, 0f, RayLength);
        var miss = toObstacle - direction * along;
        return miss.x * miss.x + miss.y * miss.y + miss.z * miss.z < ObstacleRadius * ObstacleRadius;
    });
}
