/*
 * Each time it is enabled, moves its object last among its siblings so it draws on top of them.
 */
using UnityEngine;

public class BringToFront : MonoBehaviour {

	void OnEnable()
	{
		transform.SetAsLastSibling ();
	}
}
