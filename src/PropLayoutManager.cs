using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Decorates each queued module's prop paths by placing a randomly chosen layout at each point and
/// filling its slots with random props of matching size.
/// </summary>
public class PropLayoutManager : WorldItemManager {
	/// <summary>
	/// Enum for all Prop Layout Sizes. Prop Layouts consist of four props per object, each one is width by height
	/// Example: W1_H2 would be two W1_H1 props stacked on top of each other
	/// </summary>
	public enum PropLayoutItemSize {
		None,
		W1_H1,
		W1_H2,
		W2_H1,
		W2_H2,
		W2_H4,
		W4_H2,
		W4_H4
	}


	/// <summary>
	/// The Prop Layouts that will be used to decorate modules. Any defined variables for each Layout will be defined in each index in the array
	/// This includes size and Layout offset
	/// </summary>
	public Transform[] layouts;

	private PropLayoutItemSize[] propSizes;

	public Vector3 layoutScale = Vector3.one;
	public Vector3 allowedOffset = new Vector3(0, 0, 0);
	public Vector3 allowedRotation = new Vector3(0, 0, 180);
	public Vector3 allowedScale = new Vector3(-1, -1, 1);

	/// <summary>
	/// Create our prop object pools
	/// </summary>
	public override void Awake() {
		base.Awake ();

		for (int i = 0; i < layouts.Length; i++) {
			// Layouts are replaced by scene copies so they can be moved as placement templates
			// without changing the prefabs.
			layouts[i] = Instantiate(layouts[i]);
		}

		//Load Prop Layout Size definitions into an array so we don't have to caste a prefab every time
		CachePropSizes ();

		for (int i = 0; i < propSizes.Length; i++) {
			if (propSizes[i] == PropLayoutItemSize.W1_H1) {
				// Pool sizes shrink as props grow: six for small props, five for the 2x4 sizes and
				// four for 4x4; a size of None gets no pool.
				CreateObjectPool(itemPrefabs[i], 6, false, true);
			} else if (propSizes[i] == PropLayoutItemSize.W1_H2 || propSizes[i] == PropLayoutItemSize.W2_H1 || propSizes[i] == PropLayoutItemSize.W2_H2) {
				CreateObjectPool(itemPrefabs[i], 6, false, true);
			} else if (propSizes[i] == PropLayoutItemSize.W2_H4 || propSizes[i] == PropLayoutItemSize.W4_H2) {
				CreateObjectPool(itemPrefabs[i], 5, false, true);
			} else if (propSizes[i] == PropLayoutItemSize.W4_H4) {
				CreateObjectPool(itemPrefabs[i], 4, false, true);
			}
		}
	}

	private void Start() {
		delayLoading = 0.2f;
	}

	/// <summary>
	/// Loads a level module
	/// </summary>
	public override void PopulateNewModule () {
		for (int i = 0; i < moduleQueue.Count; i++) {
			LevelModule levelModule = moduleQueue[i];
			Transform parentModule = levelModule.transform;

			//First, check if we are loading a milestone module, if required
			PlaceMilestone(levelModule);

			if (!populate) continue;

			if (itemPrefabs.Count == 0) continue;

			int layoutCount = layouts.Length;
			if (layoutCount == 0) continue;

			Lane[] lanes = GetLanes();

			//Populate both prop layout paths - ignores the player's current lane
			foreach(Lane selectedLane in lanes) {
				//Prop layouts only available with path set prop
				PointSet points = levelModule.Points(selectedLane, PathType.Prop);
				
				if (points == null) continue;

				Transform[] pointsArray = points.GetPointTransforms();
				
				//Loop through all the transforms in a lane's path, selecting prop layouts for each
				for (int k = 0; k < pointsArray.Length; k++) {

					Point point = points.GetPoint(k);
					
			
					int selectedIndex = -1;
					
					if (point != null) {
						//Determine which prop layout to load based on the selected point's bitmask
						if (point.itemMask == ItemMask.None) {
							selectedIndex = UnityEngine.Random.Range(0, layoutCount);
						} else if (point.itemMask == ItemMask.Include) {
							
							// An Include point makes one random try only; when the pick is not in
							// the list, this point gets no layout.
							int includeIndex = UnityEngine.Random.Range(0, layouts.Length);
							if (IsItemInList(point.itemList, layouts[includeIndex].name)) {
								selectedIndex = includeIndex;
								
							}
						} else if (point.itemMask == ItemMask.Exclude) {
							int iterations = 0;
							selectedIndex = UnityEngine.Random.Range(0, layoutCount);
							bool validSelection = false;
							// Walks from a random start through every layout at most once; with
							// all of them excluded the point is skipped.
							while (!validSelection && iterations < layoutCount) {
								validSelection = true;
								if (IsItemInList(point.itemList, layouts[selectedIndex].name)) {
									validSelection = false;
								}
								if (!validSelection) {
									selectedIndex++;
									if (selectedIndex >= layoutCount) {
										selectedIndex = 0;
									}
								} else {
									break;
								}
								iterations++;
							}
							//If we never found a valid prop option, skip over it
							if (!validSelection) {
								continue;
							}
						} else {
							continue;
						}
					} else {
						//If no point is found, populate the point randomly
						selectedIndex = UnityEngine.Random.Range(0, layoutCount);
					}
				

					if (selectedIndex == -1) continue;

					Transform layout = layouts[selectedIndex];
					layout.position = pointsArray[k].position;
					layout.rotation = pointsArray[k].rotation;
					layout.localScale = layoutScale;
					
					// Each axis separately adds either zero or the full allowed amount, chosen at
					// random.
					if (allowedOffset != Vector3.zero) {
						layout.localPosition += new Vector3(UnityEngine.Random.Range(0, 2) * allowedOffset.x, UnityEngine.Random.Range(0, 2) * allowedOffset.y, UnityEngine.Random.Range(0, 2) * allowedOffset.z);
					}
					if (allowedRotation != Vector3.zero) {
						layout.localRotation = Quaternion.Euler(layout.localRotation.eulerAngles + new Vector3(UnityEngine.Random.Range(0, 2) * allowedRotation.x, UnityEngine.Random.Range(0, 2) * allowedRotation.y, UnityEngine.Random.Range(0, 2) * allowedRotation.z));
					}
					if (allowedScale != Vector3.zero) {
						// Each of x and y flips to the allowed scale at random, which mirrors the
						// layout by default; z always keeps the base scale.
						layout.localScale = new Vector3(UnityEngine.Random.Range(0, 2) == 1 ? allowedScale.x : layoutScale.x, UnityEngine.Random.Range(0, 2) == 1 ? allowedScale.y : layoutScale.y, layoutScale.z);
					}
					
					PropLayoutItemSize lastSize = PropLayoutItemSize.None;
					List<int> availableIndexes = new List<int>();
					WorldItem randomProp = null;
					int randomIndex = 0;
					foreach (Transform item in layout) {
						// Slot size comes from the child's local scale, so a child scaled 2 by 1
						// must match W2_H1; scales without an enum name make Enum.Parse throw.
						PropLayoutItemSize size = (PropLayoutItemSize)Enum.Parse(typeof(PropLayoutItemSize), "W"+item.localScale.x.ToString()+"_H"+item.localScale.y.ToString());
						if (lastSize != size || availableIndexes.Count == 0) {
							// Candidates are removed once used, so a layout never repeats a prop
							// among consecutive children of one size; when more slots share a size
							// than props exist, the candidates are refilled.
							availableIndexes = GetPropIndexes(size);
							lastSize = size;
						}
						if (availableIndexes.Count == 0) continue;
						randomIndex = UnityEngine.Random.Range(0, availableIndexes.Count);
						randomProp = itemPrefabs[availableIndexes[randomIndex]];
						availableIndexes.RemoveAt(randomIndex);
						
						if (randomProp != null) {
							Add(parentModule, randomProp, item.position, pointsArray[k].rotation);
						}
					}
				}
			}
        }
		moduleQueue.Clear();
    }

    /// <summary>
    /// Caches the sizes of all the props--avoids having to caste to a PropLayoutItem every time
    /// </summary>
    private void CachePropSizes() {
        propSizes = null;
        propSizes = new PropLayoutItemSize[itemPrefabs.Count];
        for (int i = 0; i < itemPrefabs.Count; i++) {
			// Every item prefab must be a PropLayoutItem, or this throws.
			propSizes[i] = (itemPrefabs[i] as PropLayoutItem).size;
        }
    }

    /// <summary>
    /// Retrieves the a random prop of the specified size
    /// </summary>
    private WorldItem GetRandomProp(string propSize) {
        List<int> indexes = GetPropIndexes(propSize);
		WorldItem item = itemPrefabs[indexes[UnityEngine.Random.Range(0, indexes.Count)]];
        if (item != null) {
            return item;
        }
        return null;
    }

	private WorldItem GetRandomProp(PropLayoutItemSize propSize) {
		List<int> indexes = GetPropIndexes(propSize);
		WorldItem item = itemPrefabs[indexes[UnityEngine.Random.Range(0, indexes.Count)]];
		if (item != null) {
			return item;
		}
		return null;
	}

	private List<int> GetPropIndexes(PropLayoutItemSize propSize) {
		List<int> indexes = new List<int>();
		for (int i = 0; i < propSizes.Length; i++) {
			if (propSizes[i] == propSize) {
				indexes.Add(i);
			}
		}
		return indexes;
	}

    /// <summary>
    /// Retrieves the indexes of all props based on their size
    /// </summary>
    private List<int> GetPropIndexes(string propSize) {
        List<int> indexes = new List<int>();
        for (int i = 0; i < itemPrefabs.Count; i++) {
			// Matches by name suffix rather than by the cached size, so it depends on naming
			// rather than on the size field.
			if (itemPrefabs[i].name.EndsWith(propSize)) {
				indexes.Add(i);
            }
        }
        return indexes;
    }

	/// <summary>
	/// Checks for a string within a list of strings
	/// </summary>
	private bool IsItemInList(string[] list, string theName) {
		for (int i = 0; i < list.Length; i++) {
			// List entries match as case-insensitive name prefixes, so "Tree" matches
			// "trees_large".
			if (theName.StartsWith(list[i], StringComparison.OrdinalIgnoreCase)) {
				return true;
			}
		}
		return false;
	}
}
