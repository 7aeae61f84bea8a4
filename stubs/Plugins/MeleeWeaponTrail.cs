// Stand-in for the Melee Weapon Trail plug-in's component (a sword-swing trail renderer). Nothing is
// drawn; the game only reads whether the component is enabled.
using UnityEngine;

public class MeleeWeaponTrail : MonoBehaviour
{
}
