/*
 * Loads the program's HLSL effects from resources embedded in this assembly, exposes them through
 * public fields, and records each one in a list so they can be handled as a group. A single lazily
 * created instance is reached through Instance. LoadAllEffects needs an existing Direct3D 9
 * device. Around a device reset, BeforeDeviceReset must run before the reset and AfterDeviceReset
 * after it, and ReleaseAllShaders disposes the listed effects.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using SharpDX.Direct3D9;

namespace TorraVia.Shaders
{
    public class ShaderManager
    {
        /// <summary>
        /// Created on the first read of Instance and then reused for the rest of the process.
        /// </summary>
        private static ShaderManager instance;

        public static ShaderManager Instance
        {
            get
            {
                if (instance == null)
                    instance = new ShaderManager();

                return instance;
            }
        }

        private const string EFFECTS_PATH = "TorraVia.Shaders.Effects";

        public Effect EffectShadow;
        public Effect EffectCombinedRenderer;
        public Effect EffectSSAO;
        public Effect EffectFullscreenQuad;
        public Effect EffectBlur;
        public Effect EffectOverlay;
        public Effect EffectDepth;
        public Effect EffectModel;
        /// <summary>
        /// LoadEffect adds every effect it creates here; the reset and release methods walk this
        /// list rather than the named fields.
        /// </summary>
        private List<Effect> allEffects = new List<Effect>();

        public bool bRenderShadow;

        public void LoadAllEffects(Device device)
        {
            // Clearing first means the list holds only the effects created by this load.
            allEffects.Clear();

            EffectShadow = LoadEffect(device, EFFECTS_PATH + ".shadowmap.fx");

            EffectCombinedRenderer = LoadEffect(device, EFFECTS_PATH + ".combinedRenderer.fx");
            EffectSSAO = LoadEffect(device, EFFECTS_PATH + ".ssao.fx");
            EffectFullscreenQuad = LoadEffect(device, EFFECTS_PATH + ".fullscreenQuad.fx");
            EffectDepth = LoadEffect(device, EFFECTS_PATH + ".depth.fx");
            EffectModel = LoadEffect(device, EFFECTS_PATH + ".model.fx");
            EffectBlur = LoadEffect(device, EFFECTS_PATH + ".blur.fx");
            EffectOverlay = LoadEffect(device, EFFECTS_PATH + ".overlay.fx");
        }

        private Effect LoadEffect(Device device, string FileName)
        {
            // Manifest resource names are dot-separated, e.g. "TorraVia.Shaders.Effects.blur.fx",
            // and are case-sensitive.
            Stream effectFile = Assembly.GetExecutingAssembly().GetManifestResourceStream(FileName);
            TextReader tr = new StreamReader(effectFile);
            Effect effect = Effect.FromStream(device, effectFile, ShaderFlags.None);
            allEffects.Add(effect);
            return effect;
        }

        private void SafeDispose(Effect effect)
        {
            if (effect != null)
            {
                effect.Dispose();
                effect = null;
            }
        }

        public void ReleaseAllShaders()
        {
            // Disposes each listed effect in load order.
            foreach(Effect effect in allEffects)
            {
                SafeDispose(effect);
            }
 
        }

        public void BeforeDeviceReset()
        {
            foreach (Effect effect in allEffects)
            {
                // OnLostDevice releases the effect's default-pool resources, which Direct3D 9
                // requires before a device reset can succeed.
                effect.OnLostDevice();
            }
        }

        public void AfterDeviceReset()
        {
            foreach (Effect effect in allEffects)
            {
                // OnResetDevice re-creates those resources once the device has been reset.
                effect.OnResetDevice();
            }
        }
    }
}
