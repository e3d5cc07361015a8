/*
 * Fades a mesh overlay in or out by easing the overall alpha of a per-instance material toward 0
 * or 1 each frame. Initialize must run first: it creates the material copy, assigns the mesh and
 * starts fully hidden. Until then SetActive and Update do nothing. SetActive only sets the target,
 * and Update moves alpha toward it.
 */
using UnityEngine;

public class AlignmentVisual : MonoBehaviour
{
    [SerializeField] private MeshRenderer alignment;
    [SerializeField] private Material alignmentMaterial;
    private static readonly int TextureScale = Shader.PropertyToID("_TextureScale");
    private static readonly int OverallAlpha = Shader.PropertyToID("_OverallAlpha");
    private static readonly int PulseSpeed = Shader.PropertyToID("_PulseSpeed");

    private Material materialInstance;
    private float alpha;
    private float targetAlpha;
    
    private const float LERP_SPEED = 2f;

    public void Initialize(Mesh cMesh) {

        if (materialInstance == null) {
            // A copy of the assigned material, so alpha changes here leave the source asset
            // untouched; it is created once and reused on later Initialize calls.
            materialInstance = new Material(alignmentMaterial);
        }

        alignment.GetComponent<MeshFilter>().mesh = cMesh;
        alignment.material = materialInstance;
        alpha = 0f;
        targetAlpha = 0f;

        UpdateVisual();
    }

    public void SetActive(bool active)
    {
        if (materialInstance == null) {
            return;
        }

        targetAlpha = active ? 1f : 0f;
    }

    public void Update()
    {
        if (materialInstance == null) {
            return;
        }

        if (targetAlpha != alpha)
        {
            if (targetAlpha > alpha)
            {
                // At LERP_SPEED 2 a full fade from 0 to 1 takes half a second; any overshoot past
                // the target is clamped back to it.
                alpha += Time.deltaTime * LERP_SPEED;

                if (alpha > targetAlpha)
                {
                    alpha = targetAlpha;
                }
            }
            else
            {
                alpha -= Time.deltaTime * LERP_SPEED;

                if (alpha < targetAlpha)
                {
                    alpha = targetAlpha;
                }
            }

            UpdateVisual();
        }
    }

    private void UpdateVisual()
    {
        materialInstance.SetFloat(OverallAlpha, alpha);
        // The renderer is switched off once alpha reaches 0, so a fully faded overlay is not
        // drawn.
        alignment.enabled = alpha > 0;
    }
}
