/*
 * Loads and holds the Direct3D textures and surfaces the renderer shares: embedded material, road,
 * lens flare and noise images, a sky box texture built from a gradient or a supplied bitmap, and
 * render targets for cascaded shadow maps and SSAO. ResetTextures builds everything in a fixed
 * order and sets ErrorString before each stage, so an exception that escapes leaves the failing
 * stage named. UpdateShadowMapTexture steps the shadow quality and format down until allocation
 * succeeds, and UpdateSSAOTexture allocates targets the size of the back buffer.
 * ReleaseAllTextures disposes the same set. All of this state is held in public fields reached
 * through Instance.
 */
using System;
using System.IO;
using System.Drawing;
using Microsoft.DirectX.Direct3D;
using TorraVia.Utils;
using System.Reflection;
using System.Collections;

namespace TorraVia.Textures
{
    /// <summary>
    /// Pairs a loaded texture with a display name and a width and height that are stored as given;
    /// every road texture created here uses 0.6 for both.
    /// </summary>
    public class TextureEnhanced
    {
        public Texture Texture;
        public float WidthPhysical;
        public float HeightPhysical;
        public string Name;
    }

    public class TextureManager
    {
        /// <summary>
        /// Manifest resource prefix; LoadEmbeddedTexture appends the file name unchanged.
        /// </summary>
        const string DEFAULT_TEXTURE_DIRECTORY = "TorraVia.Textures.TextureFiles.";

        public enum ModelEffects
        {
            None,
            Custom,
            Wood,
            Perspex,
            Foam,
        }

        //singleton
        private static TextureManager instance = null;
        /// <summary>
        /// Created on the first read and returned on every later read.
        /// </summary>
        public static TextureManager Instance
        {
            get
            {
                if (instance == null) { instance = new TextureManager(); }
                return instance;
            }
        }



        /// <summary>
        /// ShadowsEnabled is the requested setting and ShadowsAvaiable records whether allocation
        /// succeeded. UpdateShadowMapTexture lowers ShadowQuality (1 to 3) and ShadowMapSize as it
        /// falls back, and it sets ShadowMapIs32F to show whether the R32F format or the X8R8G8B8
        /// format was obtained.
        /// </summary>
        public bool ShadowsEnabled = true;
        public bool ShadowsAvaiable = true;
        public int ShadowQuality = 1;
        public int ShadowMapSize = 1024;
        public bool ShadowMapIs32F = true;
        public bool isUseSSAO = true;

        /// <summary>
        /// Cascade count. CSMSplits starts from it, and the split shadow texture places that many
        /// square tiles side by side, so 4 tiles of 1024 give a 4096 x 1024 target.
        /// </summary>
        public const int shadowMapSplits = 4;
        public Texture DepthTexture;
        public Surface DepthTextureSurface;
        public Texture ShadowMapDepthStencilTexture;
        public Surface ShadowMapDepthStencilSurface;

        public Texture SSAOScreenSpacePositionTexture;
        public Texture SSAOScreenSpaceNormalsTexture;

        public bool UpdateSkyBoxTextureRequired = false;

        //Textures 
        public Texture DefaultSkyBoxTexture = null;
        public Texture BlankTexture = null;
        public Texture DashTexture = null;
        public Texture WoodTexture = null;
        public Texture PerspexTexture = null;
        public Texture FoamTexture = null;
        public Texture LensFlareTexture = null;
        public Texture LensFlareOnionTexture = null;
        public Texture LensFlareBurstTexture = null;
        public Texture RandomNormalMap = null;
        public ModelEffects ModelEffect = ModelEffects.None;

        public Color CustomAmbientColour = Color.LightGray;
        public float CustomAmbientBrightness = 1;
        public Color CustomDiffuseColour = Color.LightGray;
        public float CustomDiffuseBrightness = 0.5f;
        public Color CustomSpecularColour = Color.LightGray;
        public float CustomSpecularBrightness = 0.5f;
        public float CustomMaterialSpecularExponent = 100;

        /// <summary>
        /// ResetTextures clears this and refills it with ten TextureEnhanced entries in a fixed
        /// order.
        /// </summary>
        public ArrayList RoadTextures = null; //of TextureEnhanced


        public float DefaultAmbientBrightness = 1;
        public float DefaultDiffuseBrightness = 0.5f;
        public float DefaultSpecularBrightness = 0.5f;
        public float DefaultSpecularExponent = 100;

        /// <summary>
        /// Single-tile shadow target with its own depth stencil. It is allocated alongside the
        /// split texture as a ShadowMapSize square.
        /// </summary>
        public Texture ShadowMapTextureOld = null;
        public Surface ShadowMapTextureSurfaceOld = null;
        public Surface ShadowMapDepthStencilSurfaceOld = null;

        public Texture ShadowMapTexture = null;
        public Surface ShadowMapTextureSurface = null;
        public Texture ShadowMapOcclusionTexture = null;
        public Surface ShadowMapOcclusionSurface = null;

        /// <summary>
        /// A 1 x 1 render target that is allocated together with the other shadow resources.
        /// </summary>
        public Texture ShadowMapDisabledTexture = null;
        public Surface ShadowMapDisabledSurface = null;
        public int CSMSplits = shadowMapSplits;



        public Surface SSAOScreenSpacePositionSurface = null;
        public Surface SSAOScreenSpaceNormalsSurface = null;
        public Texture SSAOOcclusionTexture = null;
        public Surface SSAOOcclusionSurface = null;
        public Surface SSAOODepthStencilSurface = null;

        /// <summary>
        /// The device's own render target and depth stencil. ResetTextures captures them after the
        /// offscreen targets exist, and ReleaseAllTextures releases them last.
        /// </summary>
        public Surface MainRenderTargetSurface = null;
        public Surface MainDepthStencilSurface = null;

        /// <summary>
        /// Kept across resets: ResetTextures generates the default gradient only when this is null,
        /// so a bitmap set by UpdateSkyBoxTexture survives.
        /// </summary>
        public Bitmap SkyBoxBitmap = null;

        /// <summary>
        /// Set before each stage of ResetTextures and cleared at its end, so after an escaping
        /// exception it names the stage that failed.
        /// </summary>
        public string ErrorString = "";

        public TextureManager()
            : base()
        {
            RoadTextures = new ArrayList();
        }

        /// <summary>
        /// The blank, wood, perspex, foam, dash, road, sky box and SSAO loads are not guarded, so
        /// their exceptions propagate; the lens flare images and the random normal map fall back to
        /// null instead. Resources in Pool.Default are lost on a Direct3D device reset, so this has
        /// to run again after one.
        /// </summary>
        public void ResetTextures(Device device, Size screenBufferSize)
        {
            
            //Create Textures
            ErrorString = "Error Loading Material Textures";
            BlankTexture = LoadEmbeddedTexture("blank.JPG", device);
            
            ErrorString = "Error Loading Material Textures (Wood)";
            WoodTexture = LoadEmbeddedTexture("wood texture.png", device);
            
            ErrorString = "Error Loading Material Textures (Perspex)";
            PerspexTexture = LoadEmbeddedTexture("perspex texture.png", device);
            
            ErrorString = "Error Loading Material Textures (Foam)";
            FoamTexture = LoadEmbeddedTexture("foam texture.png", device);
            
            // Dash has no ErrorString of its own, so a failure here reports the Foam message.
            DashTexture = LoadEmbeddedTexture("dash.png", device);
            // An image that fails to load leaves its field null instead of stopping the reset.
            try { LensFlareTexture = LoadEmbeddedTexture("lensflare3.PNG", device); } catch { LensFlareTexture = null; }
            try { LensFlareOnionTexture = LoadEmbeddedTexture("large_circle_reallydark.png", device); } catch { LensFlareOnionTexture = null; }
            try { LensFlareBurstTexture = LoadEmbeddedTexture("small_burst.png", device); } catch { LensFlareBurstTexture = null; }
            try { RandomNormalMap = LoadEmbeddedTexture("randomNormalMap.jpg", device); } catch { RandomNormalMap = null; }

            //Create Textures
            ErrorString = "Error Loading Road Textures";
            // Emptied before refilling so that repeated resets keep exactly ten entries;
            // ReleaseAllTextures disposes the textures themselves.
            RoadTextures.Clear();
            RoadTextures.Add(this.LoadEmbeddedTextureEnhanced("Paving1.jpg", device, "Grey Paving", 0.6f, 0.6f));
            RoadTextures.Add(this.LoadEmbeddedTextureEnhanced("Paving2.jpg", device, "Light Paving", 0.6f, 0.6f));
            RoadTextures.Add(this.LoadEmbeddedTextureEnhanced("Paving3.jpg", device, "Herringbone", 0.6f, 0.6f));
            RoadTextures.Add(this.LoadEmbeddedTextureEnhanced("Paving4.jpg", device, "Cobbles", 0.6f, 0.6f));
            RoadTextures.Add(this.LoadEmbeddedTextureEnhanced("Asphalt.jpg", device, "Asphalt", 0.6f, 0.6f));
            RoadTextures.Add(this.LoadEmbeddedTextureEnhanced("Gravel.jpg", device, "Bound Gravel", 0.6f, 0.6f));
            RoadTextures.Add(this.LoadEmbeddedTextureEnhanced("Grass.jpg", device, "Grass", 0.6f, 0.6f));
            RoadTextures.Add(this.LoadEmbeddedTextureEnhanced("Sand.jpg", device, "Light Gravel", 0.6f, 0.6f));
            RoadTextures.Add(this.LoadEmbeddedTextureEnhanced("Water.jpg", device, "Water", 0.6f, 0.6f));
            RoadTextures.Add(this.LoadEmbeddedTextureEnhanced("Stones.jpg", device, "Pebbles", 0.6f, 0.6f));
            
            ErrorString = "Error Loading Sky Box";
            // The default sky is Azure at the bottom and Blue at the top, which is row 0 of the
            // gradient.
            if (this.SkyBoxBitmap == null)
                this.SkyBoxBitmap = SkyBoxTexture.GenerateGradientBitmap(Color.Azure, Color.Blue);

            ErrorString = "Error Loading Default Sky Box";
            // Uploaded from SkyBoxBitmap, whether that holds the default gradient or a bitmap kept
            // from UpdateSkyBoxTexture.
            DefaultSkyBoxTexture = LoadTextureFromBitmap(SkyBoxBitmap, device);
            
            ErrorString = "Error Loading Shadow Map Textures";
            // Does not throw when allocation fails; it lowers the quality or clears
            // ShadowsAvaiable, which the block below checks.
            this.UpdateShadowMapTexture(device, CSMSplits);
            
            ErrorString = "Error Initialising SSAO Textures";
            // Has no fallback of its own, so an allocation failure here escapes ResetTextures with
            // the SSAO message in ErrorString.
            this.UpdateSSAOTexture(device);
            


            ErrorString = "Error Loading Extended Shadow Map Textures";
            // The device targets are captured only when shadows survived allocation. If reading
            // them fails, shadows are switched off and the split shadow texture, its surface and
            // the split depth stencil surface are disposed.
            if (ShadowsAvaiable && ShadowsEnabled)
            {
                try
                {
                    MainRenderTargetSurface = device.GetRenderTarget(0);
                    MainDepthStencilSurface = device.DepthStencilSurface;
                }
                catch
                {
                    ShadowsAvaiable = ShadowsEnabled = false;
                    SafeDispose(ShadowMapTextureSurface);
                    SafeDispose(ShadowMapTexture);
                    SafeDispose(ShadowMapDepthStencilSurface);
                }
            }

            if (isUseSSAO)
            {
                try
                {
                    // If the shadow block already captured the pair, they are disposed and read
                    // again, so only one captured pair is held.
                    SafeDispose(MainRenderTargetSurface);
                    SafeDispose(MainDepthStencilSurface);
                    MainRenderTargetSurface = device.GetRenderTarget(0);
                    MainDepthStencilSurface = device.DepthStencilSurface;
                }
                catch
                {
                    isUseSSAO = false;
                    SafeDispose(SSAOScreenSpacePositionTexture);
                    SafeDispose(SSAOScreenSpacePositionSurface);
                    SafeDispose(SSAOScreenSpaceNormalsTexture);
                    SafeDispose(SSAOScreenSpaceNormalsSurface);
                    SafeDispose(SSAOOcclusionTexture);
                    SafeDispose(SSAOOcclusionSurface);
                    SafeDispose(SSAOODepthStencilSurface);
                }
            }
            ErrorString = "";
        }

        /// <summary>
        /// The image round-trips through an in-memory BMP because the loader reads an encoded
        /// stream. Rewinding to 0 is needed because Save leaves the stream positioned at its end.
        /// </summary>
        public static Texture LoadTextureFromBitmap(Bitmap aBitmap, Device device)
        {
            MemoryStream s = new MemoryStream();
            aBitmap.Save(s, System.Drawing.Imaging.ImageFormat.Bmp);
            s.Position = 0;
            Texture aTexture = Microsoft.DirectX.Direct3D.TextureLoader.FromStream(device, s);
            s.Close();
            return aTexture;
        }

        private Texture LoadEmbeddedTexture(string FileName, Device device)
        {
            // The name is the prefix plus FileName exactly as passed. GetManifestResourceStream
            // returns null when no resource has that name.
            Stream aStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(DEFAULT_TEXTURE_DIRECTORY + FileName);
            Texture aTexture = Microsoft.DirectX.Direct3D.TextureLoader.FromStream(device, aStream);
            aStream.Close();
            return aTexture;
        }

        /// <summary>
        /// Loads the image and wraps it with the name and sizes exactly as passed.
        /// </summary>
        private TextureEnhanced LoadEmbeddedTextureEnhanced(string FileName, Device device, string TextureName, float Width, float Height)
        {
            TextureEnhanced aTexture = new TextureEnhanced();
            aTexture.Texture = this.LoadEmbeddedTexture(FileName, device);
            aTexture.Name = TextureName;
            aTexture.WidthPhysical = Width;
            aTexture.HeightPhysical = Height;
            return aTexture;
        }

        /// <summary>
        /// Tries the full shadow set at the current ShadowQuality, first in R32F and then in
        /// X8R8G8B8, and drops one level only after both fail. For example, starting at 3, a 2048
        /// failure in both formats falls to 2. If 1024 R32F then succeeds, break skips the
        /// decrement, leaving ShadowQuality 2, ShadowMapSize 1024 and ShadowMapIs32F true. The
        /// split textures are ShadowMapSize * numSplits wide.
        /// </summary>
        public void UpdateShadowMapTexture(Device device, int numSplits)
        {
            if (ShadowsEnabled)
            {
                // Reset to true on every call, so enabling shadows again retries allocation after
                // an earlier failure; only a failure at level 1 clears it.
                ShadowsAvaiable = true;
                while (ShadowQuality >= 1)
                {
                    ShadowMapSize = ShadowMapSizeFromShadowQuality(ShadowQuality);
                    try
                    {
                        // The depth and occlusion targets take the back buffer size at the time of
                        // this call.
                        DepthTexture = new Texture(device, device.PresentationParameters.BackBufferWidth, device.PresentationParameters.BackBufferHeight, 1, Usage.RenderTarget, Format.R32F, Pool.Default);
                        DepthTextureSurface = DepthTexture.GetSurfaceLevel(0);
                        ShadowMapTextureOld = new Texture(device, ShadowMapSize, ShadowMapSize, 1, Usage.RenderTarget, Format.R32F, Pool.Default);
                        ShadowMapTextureSurfaceOld = ShadowMapTextureOld.GetSurfaceLevel(0);
                        ShadowMapDepthStencilSurfaceOld = device.CreateDepthStencilSurface(ShadowMapSize, ShadowMapSize, DepthFormat.D24S8, MultiSampleType.None, 0, true);

                        ShadowMapTexture = new Texture(device, ShadowMapSize * numSplits, ShadowMapSize, 1, Usage.RenderTarget, Format.R32F, Pool.Default);
                        ShadowMapTextureSurface = ShadowMapTexture.GetSurfaceLevel(0);

                        ShadowMapDepthStencilTexture = new Texture(device, ShadowMapSize * numSplits, ShadowMapSize, 1, Usage.DepthStencil, Format.D24S8, Pool.Default);
                        ShadowMapDepthStencilSurface = ShadowMapDepthStencilTexture.GetSurfaceLevel(0);
    
                        ShadowMapOcclusionTexture = new Texture(device, device.PresentationParameters.BackBufferWidth, device.PresentationParameters.BackBufferHeight, 1, Usage.RenderTarget, Format.A16B16G16R16F, Pool.Default);
                        ShadowMapOcclusionSurface = ShadowMapOcclusionTexture.GetSurfaceLevel(0);
                        ShadowMapDisabledTexture = new Texture(device, 1, 1, 1, Usage.RenderTarget, Format.A16B16G16R16F, Pool.Default);
                        ShadowMapDisabledSurface = ShadowMapDisabledTexture.GetSurfaceLevel(0);

                    
                        ShadowMapIs32F = true;
                        break;
                    }
                    catch
                    {
                        // Releases whatever part of the R32F set was made before the exception,
                        // before the X8R8G8B8 attempt.
                        ReleaseShadowMapTextures();
                        try
                        {
                            // Same layout as above, but every colour target, including the
                            // occlusion and 1 x 1 targets, uses X8R8G8B8.
                            DepthTexture = new Texture(device, device.PresentationParameters.BackBufferWidth, device.PresentationParameters.BackBufferHeight, 1, Usage.RenderTarget, Format.X8R8G8B8, Pool.Default);
                            DepthTextureSurface = DepthTexture.GetSurfaceLevel(0);
                            ShadowMapTextureOld = new Texture(device, ShadowMapSize, ShadowMapSize, 1, Usage.RenderTarget, Format.X8R8G8B8, Pool.Default);
                            ShadowMapTextureSurfaceOld = ShadowMapTextureOld.GetSurfaceLevel(0);
                            ShadowMapDepthStencilSurfaceOld = device.CreateDepthStencilSurface(ShadowMapSize, ShadowMapSize, DepthFormat.D24S8, MultiSampleType.None, 0, true);

                            ShadowMapTexture = new Texture(device, ShadowMapSize * numSplits, ShadowMapSize, 1, Usage.RenderTarget, Format.X8R8G8B8, Pool.Default);
                            ShadowMapTextureSurface = ShadowMapTexture.GetSurfaceLevel(0);

                            ShadowMapDepthStencilTexture = new Texture(device, ShadowMapSize * numSplits, ShadowMapSize, 1, Usage.DepthStencil, Format.D24S8, Pool.Default);
                            ShadowMapDepthStencilSurface = ShadowMapDepthStencilTexture.GetSurfaceLevel(0);
    
                            ShadowMapOcclusionTexture = new Texture(device, device.PresentationParameters.BackBufferWidth, device.PresentationParameters.BackBufferHeight, 1, Usage.RenderTarget, Format.X8R8G8B8, Pool.Default);
                            ShadowMapOcclusionSurface = ShadowMapOcclusionTexture.GetSurfaceLevel(0);

                            ShadowMapDisabledTexture = new Texture(device, 1, 1, 1, Usage.RenderTarget, Format.X8R8G8B8, Pool.Default);
                            ShadowMapDisabledSurface = ShadowMapDisabledTexture.GetSurfaceLevel(0);


                            ShadowMapIs32F = false;
                            break;
                        }
                        catch
                        {
                            // After both formats fail, whatever was created is released. Only at the
                            // lowest quality are shadows also marked unavailable. The decrement below then
                            // brings quality to 0 and ends the loop.
                            if (ShadowQuality == 1)
                            {
                                SafeDispose(this.DepthTextureSurface);
                                SafeDispose(this.DepthTexture);
                                SafeDispose(ShadowMapTextureSurfaceOld);
                                SafeDispose(ShadowMapTextureOld);
                                SafeDispose(ShadowMapDepthStencilSurfaceOld);
                                SafeDispose(ShadowMapTextureSurface);
                                SafeDispose(ShadowMapTexture);
                                SafeDispose(ShadowMapDepthStencilSurface);
                                SafeDispose(ShadowMapDepthStencilTexture);
                                SafeDispose(ShadowMapOcclusionSurface);
                                SafeDispose(ShadowMapOcclusionTexture);
                                SafeDispose(ShadowMapDisabledSurface);
                                SafeDispose(ShadowMapDisabledTexture);
                                ShadowsAvaiable = false;
                            }
                            else
                                ReleaseShadowMapTextures();
                        }
                    }
                    // Reached only after both formats failed at this level.
                    ShadowQuality--;
                }
            }
            else
            {
                // With shadows off, the shadow resources are released and nothing is created.
                SafeDispose(ShadowMapTextureSurfaceOld);
                SafeDispose(ShadowMapTextureOld);
                SafeDispose(ShadowMapDepthStencilSurfaceOld);
                SafeDispose(ShadowMapTextureSurface);
                SafeDispose(ShadowMapTexture);
                SafeDispose(ShadowMapDepthStencilSurface);
                SafeDispose(ShadowMapDepthStencilTexture);
                SafeDispose(ShadowMapOcclusionSurface);
                SafeDispose(ShadowMapOcclusionTexture);
                SafeDispose(ShadowMapDisabledSurface);
                SafeDispose(ShadowMapDisabledTexture);
            }
            // If ShadowQuality was below 1 on entry, the loop never ran and nothing was allocated.
            // Both that case and an exhausted loop, which leaves 0, end here at 1.
            ShadowQuality = Math.Max(ShadowQuality, 1);
        }

        public void UpdateSSAOTexture(Device device)
        {
            // Nothing is allocated when SSAO is off. ResetTextures also turns it off if capturing
            // the device targets fails afterwards.
            if (!isUseSSAO) return;
            
            // The position, normals and occlusion targets all use the back buffer size and a
            // four-channel 16-bit float format, and they get a matching D24S8 depth stencil.
            SSAOScreenSpacePositionTexture = new Texture(device, device.PresentationParameters.BackBufferWidth, device.PresentationParameters.BackBufferHeight, 1, Usage.RenderTarget, Format.A16B16G16R16F, Pool.Default);
            SSAOScreenSpacePositionSurface = SSAOScreenSpacePositionTexture.GetSurfaceLevel(0);
            SSAOScreenSpaceNormalsTexture = new Texture(device, device.PresentationParameters.BackBufferWidth, device.PresentationParameters.BackBufferHeight, 1, Usage.RenderTarget, Format.A16B16G16R16F, Pool.Default);
            SSAOScreenSpaceNormalsSurface = SSAOScreenSpaceNormalsTexture.GetSurfaceLevel(0);

            SSAOOcclusionTexture = new Texture(device, device.PresentationParameters.BackBufferWidth, device.PresentationParameters.BackBufferHeight, 1, Usage.RenderTarget, Format.A16B16G16R16F, Pool.Default);
            SSAOOcclusionSurface = SSAOOcclusionTexture.GetSurfaceLevel(0);
            this.SSAOODepthStencilSurface = device.CreateDepthStencilSurface(device.PresentationParameters.BackBufferWidth, device.PresentationParameters.BackBufferHeight, DepthFormat.D24S8, MultiSampleType.None, 0, true);
        }

        /// <summary>
        /// Values outside 1..3 are clamped: 0 or below gives 512, and 4 or above gives 2048.
        /// </summary>
        private int ShadowMapSizeFromShadowQuality(int ShadowDetailLevel)
        {
            //1=512, 2=1024, 3=2048
            if (ShadowDetailLevel <= 1)
                return 512;
            if (ShadowDetailLevel >= 3)
                return 2048;
            return 1024;
        }

        private void SafeDispose(Texture aTexture)
        {
            if (aTexture != null)
            {
                aTexture.Dispose();
                aTexture = null;
            }
        }
        /// <summary>
        /// Surfaces go through ReleaseGraphics before Dispose.
        /// </summary>
        private void SafeDispose(Surface aSurface)
        {
            if (aSurface != null)
            {
                aSurface.ReleaseGraphics();
                aSurface.Dispose();
                aSurface = null;
            }
        }

        /// <summary>
        /// Releases the thirteen shadow resources, each surface before the texture it came from. It
        /// runs between fallback attempts and from ReleaseAllTextures.
        /// </summary>
        private void ReleaseShadowMapTextures()
        {
            SafeDispose(this.DepthTextureSurface);
            SafeDispose(this.DepthTexture);
            SafeDispose(ShadowMapTextureSurfaceOld);
            SafeDispose(ShadowMapTextureOld);
            SafeDispose(ShadowMapDepthStencilSurfaceOld);
            SafeDispose(ShadowMapTextureSurface);
            SafeDispose(ShadowMapTexture);
            SafeDispose(ShadowMapDepthStencilSurface);
            SafeDispose(ShadowMapDepthStencilTexture);
            SafeDispose(ShadowMapOcclusionSurface);
            SafeDispose(ShadowMapOcclusionTexture);
            SafeDispose(ShadowMapDisabledSurface);
            SafeDispose(ShadowMapDisabledTexture);
        }

        /// <summary>
        /// Disposes every resource this class creates, including each road texture and the captured
        /// device surfaces. It keeps SkyBoxBitmap and the RoadTextures list, which ResetTextures
        /// reuses and refills.
        /// </summary>
        public void ReleaseAllTextures()
        {
            SafeDispose(this.DefaultSkyBoxTexture);
            SafeDispose(this.ShadowMapTextureSurface);
            SafeDispose(this.ShadowMapTexture);
            SafeDispose(this.ShadowMapDepthStencilSurface);
            SafeDispose(this.BlankTexture);
            SafeDispose(this.WoodTexture);
            SafeDispose(this.PerspexTexture);
            SafeDispose(this.FoamTexture);
            SafeDispose(this.SSAOScreenSpacePositionTexture);
            SafeDispose(this.SSAOScreenSpaceNormalsTexture);
            SafeDispose(this.SSAOOcclusionTexture);
            SafeDispose(this.SSAOScreenSpacePositionSurface);
            SafeDispose(this.SSAOScreenSpaceNormalsSurface);
            SafeDispose(this.SSAOOcclusionSurface);
            SafeDispose(this.SSAOODepthStencilSurface);
            ReleaseShadowMapTextures();
            SafeDispose(this.DashTexture);
            SafeDispose(this.LensFlareTexture);
            SafeDispose(this.LensFlareOnionTexture);
            SafeDispose(this.LensFlareBurstTexture);
            SafeDispose(this.RandomNormalMap);
            for (int i = 0; i <= RoadTextures.Count - 1; i++)
                SafeDispose(((TextureEnhanced)this.RoadTextures[i]).Texture);
            SafeDispose(MainDepthStencilSurface);
            SafeDispose(MainRenderTargetSurface);
        }

        /// <summary>
        /// Rebuilds the sky box texture from a gradient or from FileBitmap. Nothing changes when
        /// device is null, or when a file is asked for but FileBitmap is null. The new bitmap is
        /// kept in SkyBoxBitmap so that ResetTextures reuses it.
        /// </summary>
        public void UpdateSkyBoxTexture(Device device, bool isGradient, bool DrawCompass, Color bottomColor, Color topColor, Bitmap FileBitmap)
        {
            if (device == null) return;
            if (!isGradient && FileBitmap == null) return;

            if (isGradient)
                this.SkyBoxBitmap = SkyBoxTexture.GenerateGradientBitmap(bottomColor, topColor);
            else
            {
                // The file bitmap is passed through Images.ResizeToMaxTextureSize with the device
                // before upload.
                this.SkyBoxBitmap = Images.ResizeToMaxTextureSize(FileBitmap, device);
            }

            // Disposed here, after the early returns, so a rejected call leaves the current sky
            // box in place.
            SafeDispose(this.DefaultSkyBoxTexture);
            MemoryStream tmpMS = new MemoryStream();
            this.SkyBoxBitmap.Save(tmpMS, System.Drawing.Imaging.ImageFormat.Bmp);
            tmpMS.Seek(0, SeekOrigin.Begin);
            // Unlike LoadTextureFromBitmap, this load asks for one mip level, dynamic usage, DXT1
            // compression and linear filtering.
            this.DefaultSkyBoxTexture = Microsoft.DirectX.Direct3D.TextureLoader.FromStream(device, tmpMS, 0, 0, 1, Usage.Dynamic, Microsoft.DirectX.Direct3D.Format.Dxt1, Pool.Default, Filter.Linear, Filter.Linear, 0);
            tmpMS.Close();
            tmpMS.Dispose();
        }

        /// <summary>
        /// Returns a copy of SkyBoxBitmap with TopFade rows added above and BottomFade rows added
        /// below. Each added band blends between the source's edge row and that row's average
        /// colour. SkyBoxBitmap must not be null.
        /// </summary>
        private Bitmap FadedBitmapEnds(int TopFade, int BottomFade)
        {
            Bitmap BlendBitmap = new Bitmap(SkyBoxBitmap.Width, SkyBoxBitmap.Height + TopFade + BottomFade);
            Color BottomColor, TopColor, TempColor;
            double BottomR = 0;
            double BottomG = 0;
            double BottomB = 0;
            double TopR = 0;
            double TopG = 0;
            double TopB = 0;
            double Fraction;
            for (int x = 0; x <= SkyBoxBitmap.Width - 1; x++)
            {
                // Sums the channels of the bottom and top rows; below, each sum is divided by the
                // width and truncated, giving one average colour per edge.
                TempColor = SkyBoxBitmap.GetPixel(x, SkyBoxBitmap.Height - 1);
                BottomR += TempColor.R;
                BottomG += TempColor.G;
                BottomB += TempColor.B;
                TempColor = SkyBoxBitmap.GetPixel(x, 0);
                TopR += TempColor.R;
                TopG += TempColor.G;
                TopB += TempColor.B;
            }
            BottomColor = Color.FromArgb((int)(BottomR / SkyBoxBitmap.Width), (int)(BottomG / SkyBoxBitmap.Width), (int)(BottomB / SkyBoxBitmap.Width));
            TopColor = Color.FromArgb((int)(TopR / SkyBoxBitmap.Width), (int)(TopG / SkyBoxBitmap.Width), (int)(TopB / SkyBoxBitmap.Width));
            for (int x = 0; x <= SkyBoxBitmap.Width - 1; x++)
            {
                for (int y = 0; y <= SkyBoxBitmap.Height + TopFade + BottomFade - 1; y++)
                {
                    if (y < TopFade)
                    {
                        // Fraction runs from 0 toward 2 across the band, and InterpolateColor
                        // clamps it at 1. With TopFade 10, y=0 is the average top colour, y=2 is
                        // 40% of the way to the source pixel, and from y=5 on the source's top
                        // pixel repeats. A TopFade of 0 makes no band, so this division never
                        // runs.
                        Fraction = 2.0 * y / TopFade;
                        BlendBitmap.SetPixel(x, y, SkyBoxTexture.InterpolateColor(TopColor, SkyBoxBitmap.GetPixel(x, 0), Fraction));
                    }
                    else if (y >= SkyBoxBitmap.Height + TopFade)
                    {
                        // Mirrors the top band: the first half blends from the source's bottom
                        // pixel toward the average, and the second half is the plain average
                        // bottom colour.
                        Fraction = 2.0 * (y - SkyBoxBitmap.Height - TopFade) / BottomFade;
                        BlendBitmap.SetPixel(x, y, SkyBoxTexture.InterpolateColor(SkyBoxBitmap.GetPixel(x, SkyBoxBitmap.Height - 1), BottomColor, Fraction));
                    }
                    else
                        BlendBitmap.SetPixel(x, y, SkyBoxBitmap.GetPixel(x, y - TopFade));
                }
            }
            return BlendBitmap;
        }
    }
}
