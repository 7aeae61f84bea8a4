/*
 * Callback of PreloadResource.LoadResourceAsync: receives the ready object and the caller's
 * param; returning false refuses the object, which then goes back to the pool.
 */
using UnityEngine;

public delegate bool OnPreResFinishHandler(GameObject obj, object param);
