/*
 * A world item with a roadModulesOnly flag and no behaviour.
 */
using UnityEngine;

public class PropItem : WorldItem {
	public bool roadModulesOnly = false;
}
