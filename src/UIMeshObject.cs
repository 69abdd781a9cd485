using UnityEngine;
/// <summary>
/// Create the new mesh at runtime. And replace the mesh.
/// ランタイムで新しいメッシュを作成し、メッシュを差し替えます。
/// </summary>
[ExecuteInEditMode]
public class UIMeshObject : MonoBehaviour
{
    public Material material;
    public Texture2D texture;

    void Start()
    {
        var meshRenderer = GetComponent<MeshRenderer>();
        // A null material is filled from the MeshRenderer's shared material, so the CanvasRenderer
        // draws with the same material the mesh was authored with.
        var mesh = GetComponent<MeshFilter>().sharedMesh;
        if (material == null)
        {
            material = meshRenderer.sharedMaterial;
        }

        // Clear mesh renderer.
        // メッシュレンダラーを破棄。
        meshRenderer.enabled = false;

        // Replace the mesh by CanvasRenderer.
        // CanvasRendererでメッシュを差し替え。
        // ※When a texture is not have, the mesh does not display. So create the 1pixel texture.
        // ※テクスチャがないとメッシュを表示しないので、1pixelのテクスチャを作成。
        if (mesh != null)
        {
            if (texture == null)
            {
                texture = new Texture2D(1, 1);
                texture.SetPixel(0, 0, Color.white);
                texture.Apply();
            }

            var canvasRenderer = GetComponent<CanvasRenderer>();
            // Clear first so a second Start in edit mode does not stack meshes on the canvas
            // renderer.
            canvasRenderer.Clear();
            canvasRenderer.SetMesh(mesh);
            canvasRenderer.SetMaterial(material, texture);
        }
    }
}
