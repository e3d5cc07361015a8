/*
 * Paints per-disease infection trails into render textures laid over the world map, with one
 * overlay quad and one render texture per player disease. Initialise builds the overlays after
 * Cleanup tears down old ones. CreateParticle stamps a sprite into a disease's texture, and
 * LateUpdate periodically fades all textures in cure games. Route indicators record which disease
 * has crossed which country pair, and can spawn multiplayer plane trails. Trail contents are
 * copied to CPU textures when focus is lost (BufferRenderTextures) and restored later
 * (DoReloadRenderTextures); they can also be saved as PNG bytes and loaded back, before or after
 * Initialise.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DiseaseTrailParticles : MonoBehaviour
{
    private void Awake()
    {
        // Scene-wide instance; the component that wakes last replaces any earlier one.
        DiseaseTrailParticles.instance = this;
        // Copies the assigned material, so FadeOutOverlay can change its colour without altering
        // the shared asset.
        this.fadeMaterial = new Material(this.fadeMaterial);
    }

    private void Start()
    {
    }

    /// <summary>
    /// Each frame, hides any overlay whose render texture is missing or has lost its GPU contents,
    /// and shows it again once that texture is created.
    /// </summary>
    private void Update()
    {
        if (this.overlays != null)
        {
            for (int i = 0; i < this.overlays.Length; i++)
            {
                if (this.overlays[i] != null)
                {
                    if (this.renderTextures != null && this.renderTextures.Length > i && this.renderTextures[i] != null && this.renderTextures[i].IsCreated())
                    {
                        if (!this.overlays[i].activeSelf)
                        {
                            Debug.LogWarning("OVERLAY " + i + " VALID AGAIN - enabling");
                            this.overlays[i].SetActive(true);
                        }
                    }
                    else if (this.overlays[i].activeSelf)
                    {
                        Debug.LogWarning("OVERLAY " + i + " INVALID - disabling");
                        this.overlays[i].SetActive(false);
                    }
                }
            }
        }
    }

    private void LateUpdate()
    {
        // Fades only in cure games while unpaused, and only after more than ten disease turns
        // since the last fade. For example, with lastFadeTurn 20 the next fade runs at turn 31.
        if (CGameManager.game != null && CGameManager.game.ActualSpeed > 0 && CGameManager.IsCureGame && this.renderTextures != null && World.instance.DiseaseTurn > this.lastFadeTurn + 10)
        {
            this.lastFadeTurn = World.instance.DiseaseTurn;
            for (int i = 0; i < this.renderTextures.Length; i++)
            {
                if (this.renderTextures[i] != null && this.renderTextures[i].IsCreated())
                {
                    // Passes 0.05, so the copy is redrawn through fadeMaterial at alpha 0.95.
                    this.FadeOutOverlay(this.renderTextures[i], 0.05f);
                }
            }
        }
    }

    /// <summary>
    /// Records that a disease crossed between two countries, marking both directions. In
    /// multiplayer it may also create a straight plane trail for an opponent's disease. Does
    /// nothing when this player cannot see dots in the destination.
    /// </summary>
    public void SetDiseaseTransferRoute(int diseaseID, Country source, Country destination, Vehicle.EVehicleType type)
    {
        if (!CGameManager.game.CanSeeDots(destination))
        {
            return;
        }
        bool trailExists = false;
        // The route key packs disease, source, destination and whether the vehicle is a plane.
        // Disease 1, source 3, destination 7 by air gives 20000 + 600 + 14 + 1 = 20615. Keys stay
        // distinct only while country numbers are below 100.
        int routeKey = diseaseID * 100 * 100 * 2 + source.countryNumber * 100 * 2 + destination.countryNumber * 2 + ((type != Vehicle.EVehicleType.Airplane) ? 0 : 1);
        if (this.airDiseaseTrails.ContainsKey(routeKey))
        {
            trailExists = true;
        }
        this.routeDiseaseIndicators[routeKey] = true;
        // Reuses the variable for the reverse direction so both orderings are marked; any new
        // trail below is stored under this reversed key.
        routeKey = diseaseID * 100 * 100 * 2 + destination.countryNumber * 100 * 2 + source.countryNumber * 2 + ((type != Vehicle.EVehicleType.Airplane) ? 0 : 1);
        this.routeDiseaseIndicators[routeKey] = true;
        if (this.airDiseaseTrails.ContainsKey(routeKey))
        {
            trailExists = true;
        }
        // A trail is added only when neither direction already has one, the vehicle is a plane,
        // the game is multiplayer, and the disease is not the local player's.
        if (!trailExists && type == Vehicle.EVehicleType.Airplane && CGameManager.IsMultiplayerGame && diseaseID != CGameManager.localPlayerInfo.disease.id)
        {
            this.airDiseaseTrails[routeKey] = UnityEngine.Object.Instantiate<MPVehicleDiseaseTrail>(this.airDiseaseTrailPrefab);
            this.airDiseaseTrails[routeKey].name = source.id + "-" + destination.id + "-plane";
            this.airDiseaseTrails[routeKey].SetupStraightLine(source, destination, type);
            this.airDiseaseTrails[routeKey].transform.parent = base.transform;
        }
    }

    /// <summary>
    /// True once SetDiseaseTransferRoute has marked this exact disease, direction and vehicle kind
    /// since the last Cleanup; a null country gives false.
    /// </summary>
    public bool HasDiseaseOnRoute(int diseaseID, Country source, Country destination, Vehicle.EVehicleType type)
    {
        if (destination == null || source == null)
        {
            return false;
        }
        int key = diseaseID * 100 * 100 * 2 + source.countryNumber * 100 * 2 + destination.countryNumber * 2 + ((type != Vehicle.EVehicleType.Airplane) ? 0 : 1);
        return this.routeDiseaseIndicators.ContainsKey(key);
    }

    /// <summary>
    /// Destroys overlays, releases render textures, destroys CPU buffers and forgets all route
    /// marks.
    /// </summary>
    public void Cleanup()
    {
        if (this.overlays != null)
        {
            for (int i = 0; i < this.overlays.Length; i++)
            {
                UnityEngine.Object.Destroy(this.overlays[i]);
            }
            this.overlays = null;
        }
        if (this.renderTextures != null)
        {
            for (int j = 0; j < this.renderTextures.Length; j++)
            {
                if (this.renderTextures[j])
                {
                    this.renderTextures[j].Release();
                }
            }
            this.renderTextures = null;
        }
        if (this.buffers != null)
        {
            for (int k = 0; k < this.buffers.Length; k++)
            {
                if (this.buffers[k] != null)
                {
                    UnityEngine.Object.Destroy(this.buffers[k]);
                }
            }
            this.buffers = null;
        }
        this.routeDiseaseIndicators.Clear();
    }

    public void Initialise()
    {
        Debug.Log("TRAIL PARTICLES INITIALISE");
        // One overlay per player; a multiplayer game always gets at least two.
        int overlayCount = CGameManager.game.NumberOfPlayers;
        if (CGameManager.IsMultiplayerGame && overlayCount < 2)
        {
            overlayCount = 2;
        }
        this.Cleanup();
        this.overlays = new GameObject[overlayCount];
        this.renderTextures = new RenderTexture[this.overlays.Length];
        // Pixels per world unit: the default 2048 pixels over 50 units gives 40.96.
        this.textureScale = (float)this.textureSize / this.worldSize;
        for (int i = 0; i < this.overlays.Length; i++)
        {
            if (this.overlays[i] == null)
            {
                Vector3 position = new Vector3(0f, 0f, -0.01f);
                // Each quad is centred on the origin and scaled to cover worldSize units, which
                // matches the pixel mapping in CreateParticle.
                this.overlays[i] = UnityEngine.Object.Instantiate<GameObject>(this.squareOverlayPrefab, position, Quaternion.identity);
                this.overlays[i].name = "Disease Trail Overlay " + i;
                this.overlays[i].transform.localScale = this.worldSize * Vector3.one;
            }
            RenderTexture renderTexture = this.renderTextures[i];
            if (renderTexture == null || !renderTexture.IsCreated())
            {
                this.renderTextures[i] = (renderTexture = new RenderTexture(this.textureSize, this.textureSize, 0, RenderTextureFormat.ARGB32, RenderTextureReadWrite.sRGB));
                renderTexture.Create();
            }
            this.overlays[i].GetComponent<Renderer>().material.mainTexture = renderTexture;
            // Contents loaded by UnserializeInfectionTexture before this call are copied in;
            // otherwise the texture starts from clearTexture. loadBuffers is dropped afterwards,
            // so loaded data applies to one Initialise only.
            if (this.loadBuffers != null && this.loadBuffers.Length != 0 && this.loadBuffers[i] != null)
            {
                Graphics.Blit(this.loadBuffers[i], renderTexture);
            }
            else
            {
                Graphics.Blit(this.clearTexture, renderTexture);
            }
        }
        this.loadBuffers = null;
        this.particleWidth = this.particleTexture.width;
        // World size of the full particle sprite at native resolution. CreateParticle divides it
        // by the wanted size to pick a pixel size.
        this.particleScale = (float)this.particleWidth / this.textureScale;
    }

    /// <summary>
    /// Copies rt to a scratch texture, clears rt, then draws the copy back through fadeMaterial
    /// with alpha 1 - delta. The scratch texture is made at textureSize on first use, or again
    /// after it is lost.
    /// </summary>
    public void FadeOutOverlay(RenderTexture rt, float delta)
    {
        if (rt == null || !rt.IsCreated())
        {
            return;
        }
        if (this.fadeTexture == null || !this.fadeTexture.IsCreated())
        {
            this.fadeTexture = new RenderTexture(this.textureSize, this.textureSize, 0, RenderTextureFormat.ARGB32, RenderTextureReadWrite.sRGB);
            this.fadeTexture.Create();
        }
        Graphics.Blit(rt, this.fadeTexture);
        Graphics.Blit(this.clearTexture, rt);
        this.fadeMaterial.color = new Color(1f, 1f, 1f, 1f - delta);
        Graphics.Blit(this.fadeTexture, rt, this.fadeMaterial);
    }

    public void UpdateVisibility()
    {
        for (int i = 0; i < CGameManager.game.NumberOfPlayers; i++)
        {
            if (this.overlays[i] != null)
            {
                bool visible = true;
                if (i == CGameManager.localPlayerInfo.disease.id)
                {
                    visible = true;
                }
                this.overlays[i].GetComponent<Renderer>().enabled = visible;
            }
        }
    }

    /// <summary>
    /// diseaseID must index an existing overlay, so Initialise must have run first.
    /// </summary>
    public void AddParticle(Vector3 pos, Color c, int diseaseID, Vehicle.EVehicleType type)
    {
        this.CreateParticle(pos, c, diseaseID, type);
    }

    private void CreateParticle(Vector3 pos, Color col, int diseaseID, Vehicle.EVehicleType type)
    {
        // Outside Xenolith games the passed alpha is replaced with full opacity before the halving
        // below.
        if (!CGameManager.IsXenolithGame)
        {
            col.a = 1f;
        }
        GameObject overlay = this.overlays[diseaseID];
        // World to pixel: take the offset from the quad centre, scale it, then shift by half the
        // texture. With the default scale, a point 5 units right of centre lands at 5 × 40.96 +
        // 1024 = 1228.8, floored to 1228.
        Vector3 pixelPos = pos - overlay.transform.position;
        pixelPos *= this.textureScale;
        pixelPos.x += (float)(this.textureSize / 2);
        pixelPos.y += (float)(this.textureSize / 2);
        // Random world size between minSize and maxSize; plane particles in cure games are half
        // that.
        float particleSize = Mathf.Lerp(this.minSize, this.maxSize, UnityEngine.Random.value);
        if (CGameManager.IsCureGame && type == Vehicle.EVehicleType.Airplane)
        {
            particleSize /= 2f;
        }
        // Pixel size is the sprite width divided by a whole number, so sizes come in steps. For a
        // 64-pixel sprite, particleScale is 64 / 40.96 = 1.5625; a size of 0.2 gives divisor 7 and
        // 64 / 7 = 9 pixels. Sizes at or above particleScale use the full width, capped at half
        // the texture.
        int sizeDivisor = Mathf.Max(1, Mathf.FloorToInt(this.particleScale / particleSize));
        int pixelSize = this.particleWidth / sizeDivisor;
        if (pixelSize > this.textureSize / 2)
        {
            pixelSize = this.textureSize / 2;
        }
        int pixelX = Mathf.FloorToInt(pixelPos.x);
        int pixelY = Mathf.FloorToInt(pixelPos.y);
        // Centres the square on the point, then flips y, because the pixel matrix below puts row 0
        // at the top while the computed position counts from the bottom.
        pixelX -= pixelSize / 2;
        pixelY -= pixelSize / 2;
        pixelY = this.textureSize - pixelY;
        pixelY -= pixelSize;
        // Clamps the square so it stays inside the texture, one pixel short of the far edges.
        if (pixelX < 0)
        {
            pixelX = 0;
        }
        if (pixelX >= this.textureSize - pixelSize - 1)
        {
            pixelX = this.textureSize - pixelSize - 1;
        }
        if (pixelY < 0)
        {
            pixelY = 0;
        }
        if (pixelY >= this.textureSize - pixelSize - 1)
        {
            pixelY = this.textureSize - pixelSize - 1;
        }
        // Draws straight into the disease's render texture with immediate-mode GL, then restores
        // the matrix and clears the active target.
        RenderTexture.active = this.renderTextures[diseaseID];
        GL.PushMatrix();
        GL.LoadPixelMatrix(0f, (float)this.textureSize, (float)this.textureSize, 0f);
        // Halves alpha, so particles outside Xenolith games are drawn at 0.5.
        col.a *= 0.5f;
        Graphics.DrawTexture(new Rect((float)pixelX, (float)pixelY, (float)pixelSize, (float)pixelSize), this.particleTexture, new Rect(0f, 0f, 1f, 1f), 0, 0, 0, 0, col);
        GL.PopMatrix();
        RenderTexture.active = null;
    }

    /// <summary>
    /// Returns one PNG byte array per render texture, in overlay order. Each texture is read back
    /// through a temporary Texture2D of textureSize, so every entry in renderTextures must exist.
    /// </summary>
    public byte[][] SerializeInfectionTexture()
    {
        this.infectionTex = new Texture2D(this.textureSize, this.textureSize, TextureFormat.ARGB32, false, false);
        byte[][] pngs = new byte[this.renderTextures.Length][];
        for (int i = 0; i < this.renderTextures.Length; i++)
        {
            RenderTexture renderTexture = this.renderTextures[i];
            RenderTexture.active = renderTexture;
            this.infectionTex.ReadPixels(new Rect(0f, 0f, (float)renderTexture.width, (float)renderTexture.height), 0, 0);
            this.infectionTex.Apply();
            RenderTexture.active = null;
            pngs[i] = this.infectionTex.EncodeToPNG();
        }
        UnityEngine.Object.Destroy(this.infectionTex);
        this.infectionTex = null;
        return pngs;
    }

    /// <summary>
    /// Restores trails from arrays made by SerializeInfectionTexture. Entries with a matching
    /// render texture are drawn in at once; the rest wait in loadBuffers for the next Initialise.
    /// Null entries are skipped.
    /// </summary>
    public void UnserializeInfectionTexture(byte[][] textures)
    {
        if (this.renderTextures == null || this.renderTextures.Length < textures.Length)
        {
            this.loadBuffers = new Texture2D[textures.Length];
        }
        // LoadImage resizes this 1×1 texture to the decoded PNG.
        this.infectionTex = new Texture2D(1, 1);
        for (int i = 0; i < textures.Length; i++)
        {
            if (textures[i] != null)
            {
                this.infectionTex.LoadImage(textures[i]);
                if (this.renderTextures != null && this.renderTextures.Length > i)
                {
                    Graphics.Blit(this.infectionTex, this.renderTextures[i]);
                }
                else
                {
                    this.loadBuffers[i] = this.infectionTex;
                    // The decoded texture now belongs to loadBuffers, so a fresh one is needed for
                    // the next entry.
                    this.infectionTex = new Texture2D(1, 1);
                }
            }
        }
        UnityEngine.Object.Destroy(this.infectionTex);
        this.infectionTex = null;
    }

    /// <summary>
    /// Copies trails to CPU memory when the window loses focus and restores them when focus
    /// returns.
    /// </summary>
    public void OnApplicationFocus(bool showing)
    {
        if (Application.isPlaying)
        {
            if (!showing)
            {
                this.BufferRenderTextures(false);
                return;
            }
            this.ReloadRenderTextures();
        }
    }

    /// <summary>
    /// Reads each created render texture into a Texture2D in buffers. Without force, each texture
    /// is read only once until a reload clears its flag, and its overlay is switched to show the
    /// CPU copy. With force, buffers are refreshed without touching overlays or flags.
    /// </summary>
    public void BufferRenderTextures(bool force = false)
    {
        if (this.renderTextures == null || this.renderTextures.Length == 0)
        {
            return;
        }
        // Cancels a pending reload so it cannot overwrite the state being buffered. Stopping by
        // name works because ReloadRenderTextures starts the coroutine by name.
        this.reloading = false;
        base.StopCoroutine("DoReloadRenderTextures");
        if (this.buffers == null || this.buffers.Length != this.renderTextures.Length)
        {
            this.buffers = new Texture2D[this.renderTextures.Length];
        }
        if (this.bufferedRTs == null || this.bufferedRTs.Length != this.renderTextures.Length)
        {
            this.bufferedRTs = new bool[this.renderTextures.Length];
        }
        RenderTexture previousActive = RenderTexture.active;
        for (int i = 0; i < this.renderTextures.Length; i++)
        {
            RenderTexture renderTexture = this.renderTextures[i];
            if (renderTexture.IsCreated())
            {
                if (force || !this.bufferedRTs[i])
                {
                    RenderTexture.active = renderTexture;
                    this.tempBuffer = new Texture2D(renderTexture.width, renderTexture.height, TextureFormat.ARGB32, false, false);
                    this.tempBuffer.anisoLevel = 0;
                    this.tempBuffer.filterMode = FilterMode.Point;
                    this.tempBuffer.ReadPixels(new Rect(0f, 0f, (float)renderTexture.width, (float)renderTexture.height), 0, 0, false);
                    this.tempBuffer.Apply();
                    if (!force)
                    {
                        Color pixel = this.tempBuffer.GetPixel(0, 0);
                        // A uniform grey first pixel, with all four channels equal and nonzero, is
                        // treated as an unusable readback: the texture is skipped and any earlier
                        // buffer is kept.
                        if (pixel.r == pixel.g && pixel.r == pixel.b && pixel.r == pixel.a && pixel.a > 0f)
                        {
                            RenderTexture.active = null;
                            continue;
                        }
                    }
                    if (this.buffers[i] != null)
                    {
                        UnityEngine.Object.Destroy(this.buffers[i]);
                    }
                    this.buffers[i] = this.tempBuffer;
                    RenderTexture.active = null;
                    if (!force)
                    {
                        if (this.overlays.Length > i && this.overlays[i] != null)
                        {
                            Renderer component = this.overlays[i].GetComponent<Renderer>();
                            if (component != null)
                            {
                                component.material.mainTexture = this.buffers[i];
                            }
                        }
                        this.bufferedRTs[i] = true;
                    }
                }
            }
        }
        // Restores the previous target only if it still holds GPU contents.
        if (previousActive != null && previousActive.IsCreated())
        {
            RenderTexture.active = previousActive;
        }
    }

    /// <summary>
    /// Starts the restore coroutine; BufferRenderTextures clears reloading to abort it.
    /// </summary>
    public void ReloadRenderTextures()
    {
        this.reloading = true;
        base.StartCoroutine("DoReloadRenderTextures");
    }

    private IEnumerator DoReloadRenderTextures()
    {
        yield return new WaitForEndOfFrame();
        if (this.reloading && this.renderTextures != null && this.renderTextures.Length != 0)
        {
            for (int i = 0; i < this.renderTextures.Length; i++)
            {
                // A recreated texture is filled from its CPU buffer, or cleared when no buffer was
                // made.
                if (this.renderTextures[i] != null && !this.renderTextures[i].IsCreated())
                {
                    this.renderTextures[i].Create();
                    if (this.buffers.Length > i && this.buffers[i] != null)
                    {
                        Graphics.Blit(this.buffers[i], this.renderTextures[i]);
                    }
                    else
                    {
                        Graphics.Blit(this.clearTexture, this.renderTextures[i]);
                    }
                }
                // Points the overlay back at the live render texture instead of the CPU copy.
                if (this.overlays.Length > i && this.overlays[i] != null)
                {
                    Renderer component = this.overlays[i].GetComponent<Renderer>();
                    if (component != null)
                    {
                        component.material.mainTexture = this.renderTextures[i];
                    }
                }
            }
            // After a second, if no new buffering has started, clears the buffered flags so the
            // next focus loss reads fresh contents.
            yield return new WaitForSeconds(1f);
            if (this.renderTextures != null && this.reloading)
            {
                for (int j = 0; j < this.renderTextures.Length; j++)
                {
                    this.bufferedRTs[j] = false;
                }
            }
        }
        yield break;
    }

    /// <summary>
    /// Set in Awake to the most recently woken component.
    /// </summary>
    public static DiseaseTrailParticles instance;

    /// <summary>
    /// Width and height in pixels of each trail texture.
    /// </summary>
    public int textureSize = 2048;

    /// <summary>
    /// World units covered by each side of an overlay quad.
    /// </summary>
    public float worldSize = 50f;

    private float textureScale = 1f;

    public Texture2D clearTexture;

    public float minSize = 0.1f;

    public float maxSize = 0.25f;

    private GameObject[] overlays;

    private RenderTexture[] renderTextures;

    public GameObject squareOverlayPrefab;

    private RenderTexture fadeTexture;

    /// <summary>
    /// Decoded textures waiting for Initialise, indexed by disease.
    /// </summary>
    private Texture2D[] loadBuffers;

    /// <summary>
    /// CPU copies of the render textures, written by BufferRenderTextures and read back by
    /// DoReloadRenderTextures.
    /// </summary>
    private Texture2D[] buffers;

    /// <summary>
    /// Per texture, whether it has been buffered and its overlay is showing the copy.
    /// </summary>
    private bool[] bufferedRTs;

    private int particleWidth;

    private float particleScale;

    public Texture2D particleTexture;

    public Material fadeMaterial;

    /// <summary>
    /// Multiplayer plane trails, keyed by the route key from SetDiseaseTransferRoute.
    /// </summary>
    public IDictionary<int, MPVehicleDiseaseTrail> airDiseaseTrails = new Dictionary<int, MPVehicleDiseaseTrail>();

    /// <summary>
    /// Only the presence of a key matters; every value stored is true.
    /// </summary>
    public IDictionary<int, bool> routeDiseaseIndicators = new Dictionary<int, bool>();

    public MPVehicleDiseaseTrail airDiseaseTrailPrefab;

    /// <summary>
    /// Disease turn of the last fade in LateUpdate.
    /// </summary>
    private int lastFadeTurn;

    private Texture2D infectionTex;

    private Texture2D tempBuffer;

    private bool reloading;
}
