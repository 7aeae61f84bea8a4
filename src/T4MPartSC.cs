/*
 * An empty component that only marks the object it sits on.
 */
using UnityEngine;

public class T4MPartSC : MonoBehaviour
{
} // class end
