/*
 * A component type with no fields or behaviour of its own.
 */
using UnityEngine;

public class WeaponEffect : MonoBehaviour
{
}
