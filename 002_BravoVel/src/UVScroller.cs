/*
 * Scrolls the renderer's main texture offset from the elapsed time: vertically at scrollSpeed and
 * horizontally at a tenth of it. The first time the shader is supported and a main camera exists,
 * it also turns on that camera's depth texture.
 */
using UnityEngine;

public class UVScroller : MonoBehaviour
{
    private void Awake()
    {
        this.cam = Camera.main;
        this.material = base.GetComponent<Renderer>().material;
    }

    private void Update()
    {
        if (this.material.shader.isSupported && !this.doneDepth && this.cam)
        {
            this.doneDepth = true;
            this.cam.depthTextureMode |= DepthTextureMode.Depth;
        }
        this.offset = Time.time * this.scrollSpeed;
        this.material.SetTextureOffset("_MainTex", new Vector2(this.offset / 10f, this.offset));
    }

    public float scrollSpeed = 0.1f;

    private float offset = 0f;

    private bool doneDepth;

    private Camera cam;

    private Material material;
}
