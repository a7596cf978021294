/*
 * Writes the version numbers and client settings into Global when the object awakes; running in
 * the editor forces debug mode, and debug mode erases every saved PlayerPrefs entry.
 */
using System.Diagnostics;
using UnityEngine;
using UnityEngine.UI;

public class Init : MonoBehaviour {
		void Awake () {
				Global.MajorVer = 4;
				Global.MinorVer = 31;
				Global.RevisionVer = 0;			
				Global.DebugMode = 0;
				//client type : 
				//1:HTML5
				//2:Android
				//3:IOS
				//4:Window Store				
				Global.ClinetType = 2;
				//平台 os or android
				Global.Platform = "android";               
                // Editor runs get debug mode regardless of the value set above.
                if (Application.isEditor)
					Global.DebugMode = 1;
				if (Global.DebugMode == 1) {
						PlayerPrefs.DeleteAll();
					UnityEngine.Debug.Log ("======================PlayerPrefs  DeleteAll===================");
				}
		}
}
