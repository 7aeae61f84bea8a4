/*
 * Publishes this object's transform and its children's transforms as one static waypoint list and
 * draws them as spheres in the editor.
 */
using UnityEngine;
 
public class WaypointCam : MonoBehaviour
{
   /// <summary>
   /// Shared by all instances; the last one to Awake sets it, and the list includes this object's
   /// own transform.
   /// </summary>
   public static Transform[] waypoints;
   public Color WaypointsColor = new Color(1f,0f,0f,1f);
   
   public bool draw = true;
 
   void Awake()
   {
      waypoints = gameObject.GetComponentsInChildren<Transform>();
   }
   
   void OnDrawGizmos()
   {
      if (draw)
      {
         // This refreshes the list in the editor too, so edited children show up at once.
         waypoints = gameObject.GetComponentsInChildren<Transform>();
         foreach (Transform t in waypoints)
         {
            Gizmos.color = WaypointsColor;
            Gizmos.DrawSphere(t.position, 1);
            Gizmos.color = WaypointsColor;
            Gizmos.DrawWireSphere(t.position, 6);
         }
      }
   }
}  // class end
