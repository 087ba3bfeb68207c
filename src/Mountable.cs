/*
 * Exposes a transform that serves as the mounting anchor.
 */
using UnityEngine;

public class Mountable : MonoBehaviour
{
    public Transform MountingAnchor;
}
