/*
 * Drives a crystal mesh and a background mesh from an amount between 0 and 1 and an inert flag.
 * Initialize copies both materials, assigns the same mesh to both renderers and randomizes the
 * scroll and fade phases. OnUpdate sets the target amount and the inert state, and Update eases
 * lerpAmount toward that target at one unit per second of frame time. Update also advances the
 * shader's scroll and fade timers by game time. UpdateVisual turns the eased amount into alpha,
 * tint and renderer enablement; it runs on Initialize and whenever the amount moves or the inert
 * flag changes.
 */
using UnityEngine;

public class CrystalizationVisual : MonoBehaviour
{
    [Header("Materials and Logic")]
    [SerializeField] private MeshRenderer crystalize;
    [SerializeField] private Material crystalizeMaterial;
    [SerializeField] private MeshRenderer background;
    [SerializeField] private Material backgroundMaterial;
    [SerializeField] private float alienAmount;

    [Header("Material Sliders")]
    [SerializeField] private float backgroundAlphaMin;
    [SerializeField] private float backgroundAlphaMax;
    [SerializeField] private float backgroundAlphaConcrete;
    [SerializeField] private float tilingSpeedMin;
    [SerializeField] private float tilingSpeedMax;
    [SerializeField] private float fadeSpeedMin;
    [SerializeField] private float fadeSpeedMax;
    [SerializeField] private Color backgroundColor;
    
    private Material materialInstanceCrystal;
    private Material materialInstanceBackground;

    public void Initialize(Mesh cMesh) {

        if (materialInstanceCrystal == null) {
            materialInstanceCrystal = new Material(crystalizeMaterial);
        }

        if (materialInstanceBackground == null) {
            materialInstanceBackground = new Material(backgroundMaterial);
        }

        crystalize.GetComponent<MeshFilter>().mesh = cMesh;
        crystalize.material = materialInstanceCrystal;
        crystalize.material.SetFloat(SecondAlpha, 0f);

        background.GetComponent<MeshFilter>().mesh = cMesh;
        background.material = materialInstanceBackground;

        lerpAmount = 0f;
        lerpTargetAmount = 0f;
        inert = false;
        // Random starting phases put instances created together at different points in their
        // scroll and fade cycles.
        scrollOffset = Random.value;
        fadeTime = Random.value;

        UpdateVisual();
    }

    private void Update() {

        if (materialInstanceCrystal == null) {
            return;
        }

        // Without the game instance there is no game delta time, so the scroll and fade timers
        // stay where they are.
        if (CGameManager.game == null) {
            return;
        }

        if (lerpAmount != lerpTargetAmount)
        {
            if (lerpTargetAmount > lerpAmount)
            {
                lerpAmount += Time.deltaTime * LERP_SPEED;

                if (lerpAmount > lerpTargetAmount)
                {
                    lerpAmount = lerpTargetAmount;
                }
            }
            else
            {
                lerpAmount -= Time.deltaTime * LERP_SPEED;

                if (lerpAmount < lerpTargetAmount)
                {
                    lerpAmount = lerpTargetAmount;
                }
            }
            
            UpdateVisual();
        }


        // Scroll speed runs from tilingSpeedMin at amount 0 to tilingSpeedMax at amount 1. Fade
        // speed goes from 1 to 2, so at full amount the fade cycle advances twice as fast.
        var tilingSpeed = Mathf.Lerp(tilingSpeedMin, tilingSpeedMax, lerpAmount);
        scrollOffset += tilingSpeed * CGameManager.game.DeltaGameTime;
        var fadeSpeed = Mathf.Lerp(1f, 2f, lerpAmount);
        fadeTime += fadeSpeed * CGameManager.game.DeltaGameTime;

        // These timers are pushed to the shader every frame, whether or not the amount changed.
        crystalize.material.SetFloat(FadeTime, fadeTime);
        crystalize.material.SetFloat(ScrollOffset, scrollOffset);
    }

    public void OnUpdate(float amount, bool isInert) {

        if (materialInstanceCrystal == null) {
            return;
        }

        // Small positive amounts are raised to 0.1, so 0.03 becomes 0.1 and any nonzero amount
        // still shows a crystal; an amount of 0 stays 0 and eventually hides it.
        if (amount > 0 && amount < 0.1f) {
            amount = 0.1f;
        }

        lerpTargetAmount = amount;

        // A change of the inert flag is applied at once, while a change of amount is applied
        // gradually by Update.
        if (inert != isInert) {
            inert = isInert;
            UpdateVisual();
        }
    }

    private void UpdateVisual()
    {
        var trueAmount = lerpAmount;
        // The second layer switches fully on above an amount of 0.3 instead of fading in.
        crystalize.material.SetFloat(SecondAlpha, trueAmount > 0.3f ? 1 : 0);
        // The background tint uses the amount before inert halving; at 0.5 its alpha sits midway
        // between backgroundAlphaMin and backgroundAlphaMax.
        var backgroundAlpha = Mathf.Lerp(backgroundAlphaMin, backgroundAlphaMax,
            trueAmount);
        background.material.SetColor(BackgroundTint,
            new Color(backgroundColor.r, backgroundColor.g, backgroundColor.b, backgroundAlpha));

        // From 0.9 upward, the tint set just above is replaced by one with the fixed
        // backgroundAlphaConcrete alpha.
        if (trueAmount >= 0.9) {
            background.material.SetColor(BackgroundTint,
                new Color(backgroundColor.r, backgroundColor.g, backgroundColor.b, backgroundAlphaConcrete));
        }

        // Inert halves the amount used for the crystal and hides the background. For example, 0.6
        // while inert gives an overall alpha of 0.3 + 0.2 = 0.5.
        if (inert)
        {
            trueAmount *= 0.5f;
            background.enabled = false;
        }
        else
        {
            background.enabled = true;
        }

        // The 0.2 offset keeps an enabled crystal at least faintly visible. An amount of 0.9 that
        // is not inert gives 1.1, which is clamped to 1.
        var overallAlpha = trueAmount + 0.2f;
        
        if (overallAlpha > 1f) {
            overallAlpha = 1f;
        }

        crystalize.material.SetFloat(OverallAlpha, overallAlpha);

        // Only the eased amount decides visibility, so the crystal stays drawn while fading down
        // until it reaches exactly 0.
        if (trueAmount > 0)
        {
            crystalize.enabled = true;
        }
        else
        {
            crystalize.enabled = false;
        }
    }
    
    private const float LERP_SPEED = 1f;
    
    
    private static readonly int OverallAlpha = Shader.PropertyToID("_OverallAlpha");
    private static readonly int SecondAlpha = Shader.PropertyToID("_SecondAlpha");
    private static readonly int ScrollOffset = Shader.PropertyToID("_ScrollOffset");
    private static readonly int FadeTime = Shader.PropertyToID("_FadeTime");
    private static readonly int BackgroundTint = Shader.PropertyToID("_BackgroundTint");
    
    private float lastTargetAmount;

    private float scrollOffset;

    private float fadeTime;

    private float lerpAmount;
    private float lerpTargetAmount;
    private bool inert;
}
