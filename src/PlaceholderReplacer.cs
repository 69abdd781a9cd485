/*
 * On start, this may instantiate the placeholder prefab at this object's position and rotation,
 * and it destroys that instance when this object is disabled.
 */
using UnityEngine;

public class PlaceholderReplacer : MonoBehaviour
{
  public Transform placeholder;
  public bool replaceOnStart = true;
  public int chanceRatio = 1;
  private Transform instancedObject;
  
  void Start()
  {
    if (placeholder == null)
      return;
    
    if (replaceOnStart)
      Replace();
    
    if (chanceRatio < 1)
      chanceRatio = 1;
  }
  
  public void Replace()
  {
    if (UnityEngine.Random.Range(1, chanceRatio) == 1)
      instancedObject = Instantiate(placeholder, transform.position, transform.rotation);
  }
  
  void OnDisable()
  {
    if (instancedObject != null)
    {
      // The reference is cleared after destroying, so a later disable does nothing.
      Destroy(instancedObject.gameObject);
      
      instancedObject = null;
    }
  }
}
