/*
 * Four int-backed tiers, from Data at zero to Presentation at three.
 */
using UnityEngine;

public enum TTier : int {

	Data,
	API,
	Manager,
	Presentation,
	
}
