using System;
using System.Collections;
using UnityEngine;


/// <summary>
/// Merges enabled child meshes at start into one mesh per material, then hides the sources.
/// GetComponentsInChildren also picks up this object's own filter.
/// </summary>
[AddComponentMenu("Mesh/Combine Children")]
public class CombineChildren : MonoBehaviour
{

	private Renderer theRenderer;
	// True if the triangles should use triangle
	// strips, rather than just triangle lines.
	public bool generateTriangleStrips = true;
		
		void  Start (){
				
			// We collect all the meshes to combine
			// They are then sorted by material
			Component[] filters  = GetComponentsInChildren(typeof(MeshFilter));
			// Child matrices are brought into this object's local space so the result lines up
			// under this transform.
			Matrix4x4 myTransform = transform.worldToLocalMatrix;
			Hashtable materialToMesh = new Hashtable();

			for (int i=0;i<filters.Length;i++)
			{
				MeshFilter filter = (MeshFilter)filters[i];

				Renderer curRenderer = filters[i].GetComponent<Renderer>();
				MeshCombineUtility.MeshInstance instance  = new MeshCombineUtility.MeshInstance();
				instance.mesh = filter.sharedMesh;
				if (curRenderer != null && curRenderer.enabled && instance.mesh != null)
				{
					instance.transform = myTransform * filter.transform.localToWorldMatrix;

					Material[] materials = curRenderer.sharedMaterials;
					for (int m=0;m<materials.Length;m++)
					{
						// Materials beyond the mesh's submesh count reuse its last submesh.
						instance.subMeshIndex = System.Math.Min(m, instance.mesh.subMeshCount - 1);

						// Keyed by material instance, so two separate but identical materials give
						// separate meshes.
						ArrayList objects = (ArrayList)materialToMesh[materials[m]];
						if (objects != null)
						{
							objects.Add(instance);
						}
						else
						{
							objects = new ArrayList (); 
							objects.Add(instance);
							materialToMesh.Add (materials[m], objects);
						}
					}
					
					// Only renderers that contributed are hidden. Skipped children stay visible.
					curRenderer.enabled = false;
				}
			}
				
			foreach(DictionaryEntry de in materialToMesh)
			{
				ArrayList elements = (ArrayList)de.Value;
				MeshCombineUtility.MeshInstance[] instances = (MeshCombineUtility.MeshInstance[])elements.ToArray(typeof(MeshCombineUtility.MeshInstance));
				
				// We have a maximum of one material, so just attach the mesh to our own game object
				if (materialToMesh.Count == 1)
				{
					// Make sure we have a mesh filter & renderer
					if (GetComponent(typeof(MeshFilter)) == null)
						gameObject.AddComponent(typeof(MeshFilter));
					
					theRenderer = GetComponent<MeshRenderer>();
					if (theRenderer == null)
						theRenderer = gameObject.AddComponent<MeshRenderer>();
					
					var filter = (MeshFilter)GetComponent(typeof(MeshFilter));
					filter.mesh = MeshCombineUtility.Combine(instances, generateTriangleStrips);
					theRenderer.material = (Material)de.Key;
					theRenderer.enabled = true;
				}
				// We have multiple materials to take care of, build one mesh / gameobject for each material
				// and parent it to this object
				else
				{
					GameObject go = new GameObject("Combined mesh");
					// An identity local transform keeps each combined mesh in the space set up by
					// myTransform.
					go.transform.SetParent(transform, false);
					go.transform.localScale = Vector3.one;
					go.transform.localRotation = Quaternion.identity;
					go.AddComponent(typeof(MeshFilter));
					theRenderer = go.AddComponent<MeshRenderer>();
					theRenderer.material = (Material)de.Key;
					MeshFilter filter = (MeshFilter)go.GetComponent (typeof(MeshFilter));
					filter.mesh = MeshCombineUtility.Combine(instances, generateTriangleStrips);
				}
			}
		}
}
