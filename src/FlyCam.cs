/*
 * Flies the object endlessly through WaypointCam's shared waypoint list. Each frame it turns
 * partly toward the current point, moves forward at a fixed speed, and switches to the next point,
 * wrapping to the first, once it is within magnitudeMax.
 */
using UnityEngine;
 
public class FlyCam : MonoBehaviour {

   /// <summary>
   /// Index into WaypointCam.waypoints; it starts at 0 and wraps back to 0.
   /// </summary>
   int currentWaypoint;
 
   public float rotateSpeed  = 1f;
   public float moveSpeed    = 10f;
   public float magnitudeMax = 10f;

   void Update()
   {
      if (WaypointCam.waypoints.Length>0) 
      {
         // The distance is measured in this object's local space, so scale affects it; at scale 1
         // it equals world distance.
         Vector3 vLocalTarget = transform.InverseTransformPoint(
            new Vector3(WaypointCam.waypoints[currentWaypoint].position.x,
                        WaypointCam.waypoints[currentWaypoint].position.y,
                        WaypointCam.waypoints[currentWaypoint].position.z)
         );
         
		 Vector3 lookAtPoint = new Vector3(WaypointCam.waypoints[currentWaypoint].position.x,
                                          WaypointCam.waypoints[currentWaypoint].position.y,
                                          WaypointCam.waypoints[currentWaypoint].position.z);
		
  		Quaternion desiredRotation = Quaternion.LookRotation(lookAtPoint - transform.position);  
        // With rotateSpeed 1 at 60 fps, each frame closes about 1/60 of the remaining turn, so
        // sharp turns are taken as arcs.
        transform.rotation = Quaternion.Slerp(transform.rotation, desiredRotation, Time.deltaTime * rotateSpeed);
         
		
         Vector3 forward = transform.TransformDirection(Vector3.forward);
		 // Movement never stops, so with moveSpeed 10 the object covers about 0.17 units per frame
		 // even while still turning.
		 transform.position += forward*moveSpeed*Time.deltaTime;
         
         // If a turn is too wide to pass within magnitudeMax of a point, the object circles it.
         if (vLocalTarget.magnitude < magnitudeMax)
         {
            currentWaypoint ++;
            if (currentWaypoint >= WaypointCam.waypoints.Length)
            {
               currentWaypoint = 0;
            }
         }   
      }
   }   
}  // class end 
