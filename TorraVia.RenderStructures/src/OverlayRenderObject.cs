/*
 * Draws an inherited mesh through the shared overlay effect, passing transparency and texture in
 * as effect parameters. The method returns early when the mesh is missing, disposed or hidden.
 * Each subset is drawn in every pass the effect reports.
 */
using SharpDX;
using SharpDX.Direct3D9;

using D3DDevice = SharpDX.Direct3D9.Device;
using Material = SharpDX.Direct3D9.Material;
using SharpDX.Mathematics.Interop;
using TorraVia.Shaders;

namespace TorraVia.RenderStructures
{
    public class OverlayRenderObject : RenderObject
    {
        public void Render(D3DDevice device, Vector3 DrawPosition)
        {
            if (objectMesh == null || objectMesh.IsDisposed || !isVisible)
            {
                return;
            }

            // Dividing by 255 maps 255 to 1.0 and 128 to about 0.5.
            ShaderManager.Instance.EffectOverlay.SetValue("transparency", storedTransparency / 255.0f);

            int numPasses = ShaderManager.Instance.EffectOverlay.Begin(0);

            for (int i = 0; i < numPasses; i++)
            {
                ShaderManager.Instance.EffectOverlay.BeginPass(i);

                for (int n = 0; n < nSubsets; n++)
                {
                    Texture t;

                    if (objectTexture != null)
                    {
                        t = objectTexture;
                    }
                    else
                    {
                        t = null;
                    }

                    // Every subset gets the same texture; when it is absent or disposed, the
                    // effect is given null instead.
                    if (t != null)
                    {
                        if (!t.IsDisposed)
                        {
                            ShaderManager.Instance.EffectOverlay.SetTexture("overlaytexture", t);
                        }
                        else
                        {
                            ShaderManager.Instance.EffectOverlay.SetTexture("overlaytexture", null);
                        }
                    }
                    else
                    {
                        ShaderManager.Instance.EffectOverlay.SetTexture("overlaytexture", null);
                    }


                    // Parameters changed between BeginPass and EndPass reach the device only after
                    // CommitChanges, so it has to run before each draw.
                    ShaderManager.Instance.EffectOverlay.CommitChanges();
                    objectMesh.DrawSubset(n, device);
                }


                ShaderManager.Instance.EffectOverlay.EndPass();
            }
            ShaderManager.Instance.EffectOverlay.End();

        }

    }
}
