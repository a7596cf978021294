/*
 * Makes each click of the object named LogButton log a fixed message through Global.Log.
 */
using UnityEngine;
using UnityEngine.UI;

public class LogClick : MonoBehaviour {
	void Start () {
		GameObject.Find("LogButton").GetComponent<Button>().onClick.AddListener(OnLogClick);
	}
	
	void OnLogClick (){
		Global.Log("Log Click!");
	}
	
	void Update(){

	}
}
