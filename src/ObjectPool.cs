using UnityEngine;
using System.Collections.Generic;

// Objects made from prefabs by name, kept inactive under the pool when given back.
public class ObjectPool : MonoBehaviour {
  public static ObjectPool Default { get; private set; }

  public GameObject[] prefabs;
  private readonly Dictionary<string, Stack<GameObject>> pooled_ = new Dictionary<string, Stack<GameObject>>();

  void Awake() {
    Default = this;
  }

  // A pooled object of that type, or, unless onlyPooled, a new one made from its prefab; null when there is neither.
  public GameObject GetObjectForType(string objectType, bool onlyPooled, bool activate) {
    GameObject go = null;
    Stack<GameObject> pooled;
    if (pooled_.TryGetValue(objectType, out pooled) && pooled.Count > 0) {
      go = pooled.Pop();
      go.transform.SetParent(null, false);
    } else if (!onlyPooled) {
      foreach (var prefab in prefabs) {
        if (prefab.name == objectType) {
          go = Instantiate(prefab);
          go.name = objectType;
        }
      }
    }
    if (go != null && activate) {
      go.SetActive(true);
    }
    return go;
  }

  public void PoolObject(GameObject go) {
    go.SetActive(false);
    go.transform.SetParent(transform, false);
    Stack<GameObject> pooled;
    if (!pooled_.TryGetValue(go.name, out pooled)) {
      pooled = new Stack<GameObject>();
      pooled_.Add(go.name, pooled);
    }
    pooled.Push(go);
  }
}
