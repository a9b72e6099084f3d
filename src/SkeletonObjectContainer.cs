/*
 * Holds an array of transforms assigned in the inspector.
 */
using UnityEngine;

public class SkeletonObjectContainer : MonoBehaviour {

	public Transform[] Objects;
}
