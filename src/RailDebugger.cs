/*
 * Draws a cyan unit-cube gizmo at each railing node position of PlaybackController.loadedRace.
 */
using TALVAVEX.Playback;
using UnityEngine;

public class RailDebugger : MonoBehaviour
{
    void OnDrawGizmos()
    {
        Gizmos.color = Color.cyan;
        foreach (var node in PlaybackController.loadedRace.railing)
        {
            Gizmos.DrawCube(node.position, Vector3.one);
        }
    }
}
