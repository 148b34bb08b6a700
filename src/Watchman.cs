using UnityEngine;

public class Watchman : MonoBehaviour
{
    // The game-over camera rises to this point.
    public Transform eyeTransform;
}
