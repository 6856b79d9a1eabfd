using UnityEngine;
using System.Collections.Generic;

// with key specify game object which don't destroy on scene change.
// the key must be unique
public class PermanentObject : MonoBehaviour
{
	public string permanentKey;

	static Dictionary<string, GameObject> keys_ = new Dictionary<string, GameObject>();
	
	void Awake()
	{
		// A later object with the same key is destroyed at once, so only the first one survives
		// scene loads.
		if(keys_.ContainsKey(permanentKey))
		{
			DestroyImmediate(gameObject);
			return;
		}
		keys_.Add(permanentKey, gameObject);
		DontDestroyOnLoad(gameObject);
	}
}
