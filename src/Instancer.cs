/*
 * Pools clones of Instancable prefabs, matched by prefab ID. The items list holds idle,
 * deactivated objects: CreateObjectPool and Add put objects in, and the CreateInstance overloads
 * take a matching one out, reposition and reactivate it. A new clone is instantiated only when no
 * matching one is pooled. counter counts clones instantiated since the last Clear and is not
 * lowered by Remove. Objects handed out leave the list, so Clear and Remove only destroy what is
 * currently pooled.
 */
using UnityEngine;
using System.Collections.Generic;

public class Instancer<T> where T : Instancable {
	public int counter = 0;
	public Transform parent = null;
	public List<T> items = new List<T>();
	
	public Instancer(Transform parentTransform = null) {
		this.parent = parentTransform;
	}
	
	// create an instance of a prefab or remove an old one already on the scene and swap with a new one
	public T CreateInstance(T obj) {
		return this.CreateInstance(obj, Vector3.zero, Quaternion.identity);
	}
	
	public T CreateInstance(T obj, Vector3 pos, Quaternion rot) {
		// The first pooled item whose ID matches is reused and removed from the list, so it is
		// handed out once until it is returned with Add.
		int index = obj.GetPrefabID();
		T move = null;

		for (int i = 0; i < items.Count; ++i) {
			if (items[i].GetPrefabID() == index) {
				move = items[i];
				move.transform.position = pos;
				move.transform.rotation = rot;
				move.go.SetActive(true);
				items.RemoveAt(i);
				break;
			}
		}
		
		if (move == null) {
			// On a pool miss the source is cloned, tagged with the source's ID and parented with
			// its world position kept (the true argument to SetParent).
			move = UnityEngine.Object.Instantiate(obj, pos, rot) as T;
			move.prefabID = index;
			
			if (parent != null) {
				move.transform.SetParent(parent, true);
			}
			
			if (!move.go.activeSelf) {
				move.go.SetActive(true);
			}

			++this.counter;
		}

		return move;
	}
	
	/// <summary>
	/// Reuses matching pooled items first and instantiates only the shortfall. Example: with two
	/// matching pooled items and count 5, slots 0 and 1 are reused, the third pass finds none and
	/// breaks with instances = 2, then slots 2 to 4 get new clones. With count 0 the result is an
	/// empty array.
	/// </summary>
	public T[] CreateInstance(T obj, Vector3 pos, Quaternion rot, int count) {
		bool createNewPrefab = true;
		int index = obj.GetPrefabID();
		T[] array = new T[count];
		T move;
		int instances = 0;

		for (int j = 0; j < count; ++j) {
			createNewPrefab = true;
		
			for (int i = 0; i < items.Count; ++i) {
				if (items[i].GetPrefabID() == index) {
					move = items[i];
					move.transform.position = pos;
					move.transform.rotation = rot;
					move.go.SetActive(true);
					createNewPrefab = false;
					items.RemoveAt(i);
					array[j] = move;
					++instances;
					break;
				}
			}
			
			if (createNewPrefab) {
				break;
			}
		}

		if (createNewPrefab) {
			for (int i = instances; i < count; ++i) {
				move = UnityEngine.Object.Instantiate(obj, pos, rot) as T;
				move.prefabID = index;
				
				if (parent != null) {
					move.transform.SetParent(parent, true);
				}
				
				if (!move.go.activeSelf) {
					move.go.SetActive(true);
				}
				
				array[i] = move;
				
				++this.counter;
			}
		}
		
		return array;
	}
	
	/// <summary>
	/// Pre-instantiates count clones at (0, 0, 5) and adds them to the pool; with deactive false
	/// they stay active while still sitting in the pool.
	/// </summary>
	public T[] CreateObjectPool(T obj, int count = 1, bool deactive = true) {
		int index = obj.GetPrefabID();
		T[] array = new T[count];

		for (int i = 0; i < count; ++i) {
			array[i] = UnityEngine.Object.Instantiate(obj, new Vector3(0f, 0f, 5f), Quaternion.identity) as T;
			array[i].prefabID = index;
			items.Add(array[i]);

			++this.counter;
		}

		if (parent != null) {
			for (int i = 0; i < count; ++i) {
				array[i].transform.SetParent(parent, true);
			}
		}
		
		if (deactive) {
			for (int i = 0; i < count; ++i) {
				array[i].go.SetActive(false);
			}
		}

		return array;
	}

	/// <summary>
	/// Returns an object to the pool by deactivating it; nothing checks whether it is already in
	/// the list.
	/// </summary>
	public void Add(T obj) {
		obj.go.SetActive(false);
		this.items.Add(obj);
	}
	
	public void Clear() {
		foreach (T item in items) {
			UnityEngine.Object.Destroy(item.go);
		}

		items.Clear();
		this.counter = 0;
	}

	/// <summary>
	/// Returns the live list, not a copy, so changes made by the caller change the pool.
	/// </summary>
	public List<T> GetAllItems() {
		return this.items;
	}

	public int Count() {
		return this.items.Count;
	}

	public void RemoveFirst() {
		Remove(0);
	}

	public void RemoveLast() {
		Remove(this.items.Count - 1);
	}

	/// <summary>
	/// The index must be in range, so RemoveFirst and RemoveLast need a non-empty pool, or the List
	/// indexer throws; the object is destroyed and counter stays unchanged.
	/// </summary>
	public void Remove(int index) {
		T obj = this.items[index];
		items.RemoveAt(index);
		UnityEngine.Object.Destroy(obj.go);
	}

	public void Remove(T obj) {
		if (items.Contains(obj)) {
			this.items.Remove(obj);
			UnityEngine.Object.Destroy(obj.go);
		}
	}
}
