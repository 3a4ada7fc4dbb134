/*
 * Holds one drawable mesh with its materials, texture, pose and per-face attribute runs, and draws
 * it either through a Direct3D 9 effect or through the fixed-function pipeline. SelectID walks the
 * mesh faces in order and reads the route, node, block, floor, subdivision, group and phase for
 * each face from the threshold lists. It then rebuilds the mesh's index subsets so that
 * unselected, selected, block-and-floor selected and hidden faces fall into separate subsets.
 * Render matches the effect against ShaderManager's instances to pick uniform callbacks, builds
 * the world matrix from yaw, pitch, roll, scale and a draw position, and draws every subset in
 * every pass. Per-subset colours come from materials, or from TextureManager's global model
 * effect, which can replace both texture and colours.
 */
using TorraVia.Shaders;
using TorraVia.Textures;
using SharpDX;
using SharpDX.Direct3D9;
using SharpDX.Mathematics.Interop;
using System;
using System.Collections.Generic;

namespace TorraVia.RenderStructures
{
    public class RenderObject
    {
        /// <summary>
        /// Marks where an attribute value begins in face order: the id applies from face index
        /// onward until the next entry in the same list, and SelectID expects each list to be in
        /// ascending index order.
        /// </summary>
        public struct AttributeThreshold
        {
            public long id;
            public int index;

            public AttributeThreshold(long id, int index)
            {
                this.id = id;
                this.index = index;
            }
        }
        /// <summary>
        /// Mesh whose faces SelectID regroups into subsets and whose subsets Render draws; a null
        /// or disposed mesh makes the drawing and selection methods return without work.
        /// </summary>
        public CustomMesh objectMesh;
        /// <summary>
        /// Count of subsets drawn per pass; SelectID builds nSubsets + 1 index lists, so a subset
        /// index equal to nSubsets is still in range there.
        /// </summary>
        public int nSubsets;
        /// <summary>
        /// Per-subset materials read through the GetMaterial helpers, which fall back to fixed
        /// defaults when this is null or shorter than the subset index.
        /// </summary>
        public Material[] materials;
        public Vector3 position;

        /// <summary>
        /// Uniform factor applied to all three axes when the world matrix is built.
        /// </summary>
        public float scale = 1.0f;

        public Texture objectTexture;

        /// <summary>
        /// These go to Matrix.RotationYawPitchRoll, so they are in radians.
        /// </summary>
        public float roll;
        public float pitch;
        public float yaw;

        /// <summary>
        /// False makes both render paths return before drawing; SelectID does not check it.
        /// </summary>
        public bool isVisible = true;
        /// <summary>
        /// When false, neither path binds objectTexture, and the generic shader receives the blank
        /// texture unless a model effect supplies one.
        /// </summary>
        public bool isTextured = true;
        /// <summary>
        /// When false, SetGenericSubMeshUniforms keeps texture coordinates on and uses this
        /// object's material colours even while a global model effect is active.
        /// </summary>
        public bool isModelEffectOverrideValid = true;
        public bool isShadowCaster;
        public bool isShadowed;
        /// <summary>
        /// Added, divided by 255, to the greyscale emissive value only under the Foam model effect;
        /// a value of 51 adds 0.2.
        /// </summary>
        public int additionalModelEmmisive = 0;

        public bool isStoredSelected, isStoredIsovist, isStoredHiddenGroupPhase;
        public int storedTransparency = 128;

        /// <summary>
        /// Run lists read face by face in SelectID; an empty list leaves that attribute at -1 for
        /// every face.
        /// </summary>
        public List<AttributeThreshold> RouteIDThresholds=new List<AttributeThreshold>();
        public List<AttributeThreshold> NodeIDThresholds=new List<AttributeThreshold>();
        public List<AttributeThreshold> BlockIDThresholds=new List<AttributeThreshold>();
        public List<AttributeThreshold> FloorIndexThresholds=new List<AttributeThreshold>();
        public List<AttributeThreshold> SubdivIDThresholds=new List<AttributeThreshold>();
        public List<AttributeThreshold> GroupIDThresholds=new List<AttributeThreshold>();
        public List<AttributeThreshold> PhaseIDThresholds=new List<AttributeThreshold>();

        /// <summary>
        /// Scales 0–255 colour channels into the 0–1 range the shaders take, so 128 * inv255 is
        /// about 0.502.
        /// </summary>
        static float inv255 = 1.0f / 255.0f;

        /// <summary>
        /// Retrieves the (potentially customised) ambient color of a subset.
        /// </summary>
        private RawColor4 GetMaterialAmbientColour(int iSubset)
        {
            // Null materials or an index outside the array yields the fallback colour instead of
            // throwing; the other getters follow the same rule.
            if (materials == null || iSubset < 0 || iSubset >= materials.Length)
                return new RawColor4(255, 255, 255, 255); // assume white.

            return materials[iSubset].Ambient;
        }

        /// <summary>
        /// Retrieves the (potentially customised) diffuse color of a subset.
        /// </summary>
        private RawColor4 GetMaterialDiffuseColour(int iSubset)
        {
            if (materials == null || iSubset < 0 || iSubset >= materials.Length)
                return new RawColor4(255, 255, 255, 255); // assume white.

            return materials[iSubset].Diffuse;
        }

        /// <summary>
        /// Retrieves the (potentially customised) emissive color of a subset.
        /// </summary>
        private RawColor4 GetMaterialEmissiveColour(int iSubset)
        {
            // Emissive falls back to zero colour so a subset without a material adds no
            // self-lighting.
            if (materials == null || iSubset < 0 || iSubset >= materials.Length)
                return new RawColor4(0, 0, 0, 255); // assume black.

            return materials[iSubset].Emissive;
        }

        /// <summary>
        /// Retrieves the (potentially customised) specular color of a subset.
        /// </summary>
        private RawColor4 GetMaterialSpecularColour(int iSubset)
        {
            if (materials == null || iSubset < 0 || iSubset >= materials.Length)
                return new RawColor4(169, 169, 169, 255); // assume dark grey

            return materials[iSubset].Specular;
        }

        /// <summary>
        /// Retrieves the (potentially customised) specular exponent.
        /// </summary>
        private float GetMaterialSpecularExponent(int iSubset)
        {
            // Falls back to an exponent of 100, the same value the greyscale model-effect branch
            // fixes.
            if (materials == null || iSubset < 0 || iSubset >= materials.Length)
                return 100f;

            return materials[iSubset].Power;
        }

        /// <summary>
        /// Performs rendering compatible with the Select-by-ID method in Viewport3d.
        /// </summary>
        public void SelectID(Device device, List<long> selectedRouteID, List<long> selectedNodeID, List<long> selectedBlockID)
        {
            // Passes Int32.MinValue as the floor and 0 as the subdivision, so subset 2 is reached
            // only if a floor threshold id equals Int32.MinValue; otherwise selected faces go to
            // subset 1.
            SelectID(device, selectedRouteID, selectedNodeID, selectedBlockID, Int32.MinValue, 0L);
        }

        public void SelectID(Device device, List<long> selectedRouteID, List<long> selectedNodeID, List<long> selectedBlockID, List<long> HiddenGroupID, List<long> HiddenPhaseID, short iHiddenSubset)
        {
            // Same floor and subdivision defaults as above, with faces of the hidden groups and
            // phases moved into iHiddenSubset.
            SelectID(device, selectedRouteID, selectedNodeID, selectedBlockID, Int32.MinValue, 0L, HiddenGroupID, HiddenPhaseID, iHiddenSubset);
        }

        public void SelectID(Device device, List<long> selectedRouteID, List<long> selectedNodeID, List<long> selectedBlockID, int selectedFloorIndex, long selectedSubdivID)
        {
            // Empty hidden-group and hidden-phase lists leave the hiding scans in the full
            // overload with nothing to match, so no face is moved by them.
            SelectID(device, selectedRouteID, selectedNodeID, selectedBlockID, selectedFloorIndex, selectedSubdivID, new List<long>(), new List<long>(), 0);
        }

        /// <summary>
        /// Performs rendering compatible with the Select-by-ID method in Viewport3d.
        /// </summary>
        public void SelectID(Device device, List<long> selectedRouteID, List<long> selectedNodeID, List<long> selectedBlockID, int selectedFloorIndex, long selectedSubdivID, List<long> HiddenGroupID, List<long> HiddenPhaseID, short iHiddenSubset)
        {
            if (objectMesh == null || objectMesh.IsDisposed)
                return;

            // return early if the mesh does SHOULD have ID thresholds, doesn't HAVE ID thresholds, and selected IDs were passed in.
            // Return early if any of the threshold lists were passed in with counts but result in null threshold lists.
            //  This instance would not benefit from the ID threshold selection system, so we just update our subset render
            //  visibility to display all subsets.
            if ((selectedRouteID != null && selectedRouteID.Count > 0 && RouteIDThresholds == null) ||
                (selectedNodeID != null && selectedNodeID.Count > 0 && NodeIDThresholds == null) ||
                (selectedBlockID != null && selectedBlockID.Count > 0 && BlockIDThresholds == null))
            { 
                objectMesh.UpdateSubsets(device, null);
                return;
            }

            // The hidden lists are read here without a null test, so callers pass empty lists
            // rather than null, as the overloads above do.
            int numGroups = HiddenGroupID.Count;
            int numPhases = HiddenPhaseID.Count;
            // Each attribute keeps a current id and a cursor into its threshold list; the id stays
            // -1 when its list is empty.
            long currentGroupID = -1, currentPhaseID = -1;
            int currentGroupIndex = 0, currentPhaseIndex = 0;
            if (GroupIDThresholds.Count > 0) currentGroupID = GroupIDThresholds[0].id;
            if (PhaseIDThresholds.Count > 0) currentPhaseID = PhaseIDThresholds[0].id;

            long currentRouteID;
            long currentNodeID, currentBlockID, currentFloorIndex, currentSubdivID;
            currentSubdivID = currentFloorIndex = currentBlockID = currentNodeID = currentRouteID = -1;
            int currentRouteIndex, currentNodeIndex, currentBlockIndex, currentFloorMapIndex, currentSubdivIndex;
            currentSubdivIndex = currentFloorMapIndex = currentBlockIndex = currentNodeIndex = currentRouteIndex = 0;

            // Loading entry 0 up front means faces before the first threshold's index take that
            // first id rather than -1.
            if (RouteIDThresholds.Count > 0)
            {
                currentRouteIndex = 0;
                currentRouteID = RouteIDThresholds[0].id;
            }

            if (NodeIDThresholds.Count > 0)
            {
                currentNodeIndex = 0;
                currentNodeID = NodeIDThresholds[0].id;
            }

            if (BlockIDThresholds.Count > 0)
            {
                currentBlockIndex = 0;
                currentBlockID = BlockIDThresholds[0].id;
            }

            if (FloorIndexThresholds.Count > 0)
            {
                currentFloorMapIndex = 0;
                currentFloorIndex = FloorIndexThresholds[0].id;
            }

            if (SubdivIDThresholds.Count > 0)
            {
                currentSubdivIndex = 0;
                currentSubdivID = SubdivIDThresholds[0].id;
            }

            // One index list per subset plus one extra, so subset indices 0 through nSubsets can
            // all be targeted and UpdateSubsets receives every bucket, empty ones included.
            List<uint>[] newIndices = new List<uint>[nSubsets + 1];
            for (int i = 0; i <= nSubsets; i++)
                newIndices[i] = new List<uint>();

            // Indices form a triangle list: face i uses entries i*3, i*3+1 and i*3+2.
            uint[] oldIndices = objectMesh.GetIndices();
            for (int i = 0; i < objectMesh.NumberOfFaces; i++)
            {
                // Each cursor moves at most one entry per face once the next entry's index is
                // reached; with (id 10, index 0) and (id 20, index 4), faces 0–3 read 10 and faces
                // from 4 on read 20. Two entries sharing one index are reached on successive
                // faces.
                if (currentNodeIndex >= 0 && currentNodeIndex < NodeIDThresholds.Count - 1 &&
                    NodeIDThresholds[currentNodeIndex + 1].index <= i)
                {
                    currentNodeIndex++;
                    currentNodeID = NodeIDThresholds[currentNodeIndex].id;
                }

                if (currentRouteIndex >= 0 && currentRouteIndex < RouteIDThresholds.Count - 1 &&
                    RouteIDThresholds[currentRouteIndex + 1].index <= i)
                {
                    currentRouteIndex++;
                    currentRouteID = RouteIDThresholds[currentRouteIndex].id;
                }

                if (currentBlockIndex >= 0 && currentBlockIndex < BlockIDThresholds.Count - 1 &&
                    BlockIDThresholds[currentBlockIndex + 1].index <= i)
                {
                    currentBlockIndex++;
                    currentBlockID = BlockIDThresholds[currentBlockIndex].id;
                }

                if (currentFloorMapIndex >= 0 && currentFloorMapIndex < FloorIndexThresholds.Count - 1 && 
                    FloorIndexThresholds[currentFloorMapIndex + 1].index <= i)
                {
                    currentFloorMapIndex++;
                    currentFloorIndex = FloorIndexThresholds[currentFloorMapIndex].id;
                }

                if (currentSubdivIndex >= 0 && currentSubdivIndex < SubdivIDThresholds.Count - 1 &&
                    SubdivIDThresholds[currentSubdivIndex + 1].index <= i)
                {
                    currentSubdivIndex++;
                    currentSubdivID = SubdivIDThresholds[currentSubdivIndex].id;
                }

                if (currentGroupIndex >= 0 && currentGroupIndex < GroupIDThresholds.Count - 1 &&
                    GroupIDThresholds[currentGroupIndex + 1].index <= i)
                {
                    currentGroupIndex++;
                    currentGroupID = GroupIDThresholds[currentGroupIndex].id;
                }

                if (currentPhaseIndex >= 0 && currentPhaseIndex < PhaseIDThresholds.Count - 1 &&
                    PhaseIDThresholds[currentPhaseIndex + 1].index <= i)
                {
                    currentPhaseIndex++;
                    currentPhaseID = PhaseIDThresholds[currentPhaseIndex].id;
                }

                // Subset 0 holds unselected faces, 1 faces whose route, node or block is selected,
                // and 2 selected-block faces whose subdivision and floor also match.
                int subsetIndexForPrimitive = 0;

                // Route and node matches only raise the value to 1; the block scan runs last, so
                // when the block is selected its result of 1 or 2 decides.
                if (selectedRouteID != null)
                {
                    for (int j = 0; j < selectedRouteID.Count; j++)
                    {
                        if (currentRouteID == selectedRouteID[j])
                        {
                            subsetIndexForPrimitive = 1;
                        }
                    }
                }

                if (selectedNodeID != null)
                {
                    for (int j = 0; j < selectedNodeID.Count; j++)
                    {
                        if (currentNodeID == selectedNodeID[j]) subsetIndexForPrimitive = 1;
                    }
                }

                if (selectedBlockID != null)
                {
                    for (int j = 0; j < selectedBlockID.Count; j++)
                    {
                        if (currentBlockID == selectedBlockID[j]) 
                        {
                            subsetIndexForPrimitive = 1;

                            //Filter by Subdiv ID.
                            if (selectedSubdivID == currentSubdivID || currentSubdivID < 0)
                            {
                                //Filter by Floor Map index.
                                if (selectedFloorIndex == currentFloorIndex)
                                {
                                    subsetIndexForPrimitive = 2;
                                }
                            }
                        }
                    }
                }

                // Hiding applies only to faces no selection claimed, so selected faces stay in
                // subsets 1 or 2; iHiddenSubset must lie within 0..nSubsets to index newIndices.
                if (subsetIndexForPrimitive == 0)
                {
                    for (int j = 0; j < numGroups; j++)
                    {
                        if (currentGroupID == HiddenGroupID[j])
                        {
                            subsetIndexForPrimitive = iHiddenSubset;
                            break;
                        }
                    }
                }

                // Phases are checked only when the group scan left the face in subset 0, or when
                // iHiddenSubset is itself 0.
                if (subsetIndexForPrimitive == 0)
                {
                    for (int j = 0; j < numPhases; j++)
                    {
                        if (currentPhaseID == HiddenPhaseID[j])
                        {
                            subsetIndexForPrimitive = iHiddenSubset;
                            break;
                        }
                    }
                }

                // Each face keeps its original vertex indices and winding; only the subset it
                // belongs to changes.
                newIndices[subsetIndexForPrimitive].Add(oldIndices[i * 3]);
                newIndices[subsetIndexForPrimitive].Add(oldIndices[(i * 3) + 1]);
                newIndices[subsetIndexForPrimitive].Add(oldIndices[(i * 3) + 2]);
            }

            objectMesh.UpdateSubsets(device, newIndices);
        }

        public void Render(Device device, bool useSSAO)
        {
            // Goes through the two-argument overload with a null effect, which ends in
            // RenderWithoutEffect at the stored position.
            Render(device, (Effect)null);
        }

        public void Render(Device device, Effect effect, Matrix viewMatrix)
        {
            // Draws at the origin rather than at the position field.
            Render(device, effect, viewMatrix, new Vector3(0, 0, 0));
        }

        public void Render(Device device, Effect effect, Matrix viewMatrix, Vector3 drawPosition)
        {
            // Effects are matched by reference; only the combined renderer also gets a per-subset
            // callback, and an effect matching none of them is drawn with no uniforms set here.
            if (effect == ShaderManager.Instance.EffectSSAO)
                Render(device, effect, drawPosition, viewMatrix, SetSSAOMeshUniforms, null);
            else if (effect == ShaderManager.Instance.EffectDepth)
                Render(device, effect, drawPosition, viewMatrix, SetDepthMeshUniforms, null);
            else if (effect == ShaderManager.Instance.EffectModel)
                Render(device, effect, drawPosition, viewMatrix, SetModelMeshUniforms, null);
            else if (effect == ShaderManager.Instance.EffectShadow)
                Render(device, effect, drawPosition, viewMatrix, SetShadowMeshUniforms, null);
            else if (effect == ShaderManager.Instance.EffectCombinedRenderer)
            {
                Render(device, effect, drawPosition, viewMatrix, SetGenericMeshUniforms, SetGenericSubMeshUniforms);
            }
            else
                Render(device, effect, drawPosition, viewMatrix, null, null);
        }

        /// <summary>
        /// Shared render method that incorporates uniform configurations for different shaders.
        /// The uniform modifying callbacks take the input of the render effect and the stored properties of the RenderObject.
        /// </summary>
        /// <param name="device">The rendering device.</param>
        /// <param name="effect">The shader being used to render the object.</param>
        /// <param name="drawPosition">The position the object is being rendered according to the viewport.</param>
        /// <param name="SetUniformsForEffectFunc">From the RenderObject, sets uniforms based on individual properties.</param>
        /// <param name="SetSubMeshUniformsForEffectFunc">Sets uniforms that vary from sub-mesh to sub-mesh.</param>
        public void Render(Device device, Effect effect, Vector3 drawPosition, Matrix viewMatrix, Action<Effect, Matrix, Matrix> SetUniformsForEffectFunc, Action<Effect, int> SetSubMeshUniformsForEffectFunc)
        {
            // Invisible objects and missing or disposed mesh data draw nothing.
            if (objectMesh == null || objectMesh.IsDisposed || !isVisible ||
                objectMesh.VertexBuffer == null || objectMesh.VertexBuffer.IsDisposed)
                return;

            // SharpDX uses row vectors, so vertices are rotated first, then scaled, then moved to
            // drawPosition; the position field plays no part here.
            Matrix mWorld = Matrix.RotationYawPitchRoll(yaw, pitch, roll);
            mWorld = Matrix.Multiply(mWorld, Matrix.Scaling(scale, scale, scale));
            mWorld = Matrix.Multiply(mWorld, Matrix.Translation(drawPosition));

            if (effect != null)
            {
                // Whole-object uniforms are set once before Begin, so they hold for every pass and
                // subset.
                if (SetUniformsForEffectFunc != null)
                    SetUniformsForEffectFunc(effect, mWorld, viewMatrix);

                // Each pass draws every subset, so a two-pass effect over three subsets issues six
                // DrawSubset calls.
                int numPasses = effect.Begin();
                for (int iPass = 0; iPass < numPasses; iPass++)
                {
                    effect.BeginPass(iPass);

                    for (int iSubset = 0; iSubset < nSubsets; iSubset++)
                    {
                        if (SetSubMeshUniformsForEffectFunc != null)
                            SetSubMeshUniformsForEffectFunc(effect, iSubset);

                        // CommitChanges pushes values changed inside an active pass to the device
                        // before the draw; without it the per-subset colours and textures would
                        // not reach the shader.
                        effect.CommitChanges();

                        objectMesh.DrawSubset(iSubset, device);
                    }

                    effect.EndPass();
                }
                effect.End();
            }
            else
            {
                // The fixed-function path ignores viewMatrix and both callbacks, and sets only the
                // world transform.
                RenderWithoutEffect(device, drawPosition);
                return;
            }
        }

        public void Render(Device device, Effect effect)
        {
            // An identity view makes every world-view uniform equal to the world matrix for this
            // call.
            Render(device, effect, Matrix.Identity, position);
        }

        public void RenderWithoutEffect(Device device, Vector3 drawPosition)
        {
            // Also returns when there are no subsets, so nothing is bound for an empty object.
            if (objectMesh == null || objectMesh.IsDisposed || !isVisible || nSubsets < 1)
                return;

            Matrix mWorld = Matrix.RotationYawPitchRoll(yaw, pitch, roll);
            mWorld = Matrix.Multiply(mWorld, Matrix.Scaling(scale, scale, scale));
            mWorld = Matrix.Multiply(mWorld, Matrix.Translation(drawPosition));

            device.SetTransform(TransformState.World, mWorld);

            // Texture colour is modulated with the diffuse colour, and texture alpha is turned off.
            if (objectTexture != null && isTextured)
            {
                device.SetTexture(0, objectTexture);
                device.SetTextureStageState(0, TextureStage.ColorOperation, TextureOperation.Modulate);
                device.SetTextureStageState(0, TextureStage.ColorArg1, TextureArgument.Texture);
                device.SetTextureStageState(0, TextureStage.ColorArg2, TextureArgument.Diffuse);
                device.SetTextureStageState(0, TextureStage.AlphaOperation, TextureOperation.Disable);
            }
            else
            {
                // Unbinding stage 0 keeps a texture left by an earlier draw from appearing on this
                // object.
                device.SetTexture(0, null);
            }

            for (int iSubset = 0; iSubset < nSubsets; iSubset++)
            {
                // Diffuse, ambient and specular all take the subset's ambient colour; emissive and
                // power keep the Material defaults.
                var ambient = GetMaterialAmbientColour(iSubset);
                Material m = new Material();
                m.Diffuse = ambient;
                m.Ambient = m.Diffuse;
                m.Specular = m.Diffuse;

                device.Material = m;

                objectMesh.DrawSubset(iSubset, device);
            }

            // Clears stage 0 so later draws do not inherit this object's texture.
            device.SetTexture(0, null);
        }

        public void Clear()
        {
            // The references are kept after disposal; the IsDisposed checks make later Render and
            // SelectID calls return early.
            if (objectMesh != null && !objectMesh.IsDisposed)
                objectMesh.Dispose();

            if (objectTexture != null && !objectTexture.IsDisposed)
                objectTexture.Dispose();

            // Lists are emptied in place rather than replaced, so any holder of a list reference
            // sees the change.
            RouteIDThresholds.Clear();
            NodeIDThresholds.Clear();
            BlockIDThresholds.Clear();
            SubdivIDThresholds.Clear();
            FloorIndexThresholds.Clear();

            GroupIDThresholds.Clear();
            PhaseIDThresholds.Clear();
        }

        public void SetGenerateShadowMapUniforms(Effect effect, Matrix mWorld, Matrix mView)
        {
            effect.SetValue("g_matWorld", mWorld);

            Matrix mWorld2;
            // Transposing and then inverting gives the inverse-transpose of the world matrix, the
            // matrix normally used to transform normals.
            Matrix.Transpose(ref mWorld, out mWorld2);
            Matrix mWorldInverseTranspose = Matrix.Invert(mWorld2);
            effect.SetValue("g_matWorldIT", mWorldInverseTranspose);
        }

        private void SetSSAOMeshUniforms(Effect effect, Matrix mWorld, Matrix mView)
        {
            // Only the camera world-view matrix is supplied; the world matrix alone is not set for
            // this effect.
            Matrix mWorldView = Matrix.Multiply(mWorld, mView);

            effect.SetValue("g_mWorldView", mWorldView);
        }

        private void SetDepthMeshUniforms(Effect effect, Matrix mWorld, Matrix mView)
        {
            // The depth effect receives only the world matrix.
            effect.SetValue("g_matWorld", mWorld);
        }

        private void SetModelMeshUniforms(Effect effect, Matrix mWorld, Matrix mView)
        {
            // Sets the same world and inverse-transpose pair as SetGenerateShadowMapUniforms.
            effect.SetValue("g_matWorld", mWorld);

            Matrix mWorld2;
            Matrix.Transpose(ref mWorld, out mWorld2);
            Matrix mWorldInverseTranspose = Matrix.Invert(mWorld2);
            effect.SetValue("g_matWorldIT", mWorldInverseTranspose);
        }

        private void SetGenericMeshUniforms(Effect effect, Matrix mWorld, Matrix mView)
        {
            // Per-subset material values are set separately by SetGenericSubMeshUniforms, which
            // Render calls for each subset.
            Matrix mWorldView = Matrix.Multiply(mWorld, mView);

            effect.SetValue("g_mWorld", mWorld);
            effect.SetValue("g_mWorldView", mWorldView);
        }

        private void SetGenericSubMeshUniforms(Effect effect, int subsetIndex)
        {
            // Starts from the object texture when texturing is on; Wood, Perspex and Foam then
            // replace it, whatever isModelEffectOverrideValid holds.
            var textureToUse = isTextured ? objectTexture : null;
            // Texture coordinates stay on when no global effect applies to this object and are
            // turned off when one replaces its look.
            if (TextureManager.Instance.ModelEffect == TextureManager.ModelEffects.None || !isModelEffectOverrideValid)
            {
                effect.SetValue("g_UseTextureCoordinates", 1);
            }
            else
            {
                effect.SetValue("g_UseTextureCoordinates", 0);
            }
            if (TextureManager.Instance.ModelEffect == TextureManager.ModelEffects.Wood)
            {
                textureToUse = TextureManager.Instance.WoodTexture;
            }
            if (TextureManager.Instance.ModelEffect == TextureManager.ModelEffects.Perspex)
            {
                textureToUse = TextureManager.Instance.PerspexTexture;
            }
            if (TextureManager.Instance.ModelEffect == TextureManager.ModelEffects.Foam)
            {
                textureToUse = TextureManager.Instance.FoamTexture;
            }

            // Three branches: the object's own materials, TextureManager's Custom colours, or a
            // greyscale of the material for every other effect.
            if (TextureManager.Instance.ModelEffect == TextureManager.ModelEffects.None || !isModelEffectOverrideValid)
            {
                var rawAmbient = GetMaterialAmbientColour(subsetIndex);
                // Channels are scaled to 0–1, so a channel of 255 gives 1.0 and one of 64 gives
                // about 0.251.
                var c = new Vector4(rawAmbient.R * inv255, rawAmbient.G * inv255, rawAmbient.B * inv255, rawAmbient.A * inv255);
                effect.SetValue("g_vAmbientColour", c);

                rawAmbient = GetMaterialDiffuseColour(subsetIndex);
                c = new Vector4(rawAmbient.R * inv255, rawAmbient.G * inv255, rawAmbient.B * inv255, rawAmbient.A * inv255);
                effect.SetValue("g_vDiffuseColour", c);

                rawAmbient = GetMaterialEmissiveColour(subsetIndex);
                c = new Vector4(rawAmbient.R * inv255, rawAmbient.G * inv255, rawAmbient.B * inv255, rawAmbient.A * inv255);
                effect.SetValue("g_vEmissiveColour", c);

                rawAmbient = GetMaterialSpecularColour(subsetIndex);
                c = new Vector4(rawAmbient.R * inv255, rawAmbient.G * inv255, rawAmbient.B * inv255, rawAmbient.A * inv255);
                effect.SetValue("g_vSpecularColour", c);

                float fSpecularExponent = GetMaterialSpecularExponent(subsetIndex);
                // A zero power stored in a material is replaced by TextureManager's default before
                // reaching the shader.
                if (fSpecularExponent == 0)
                    fSpecularExponent = TextureManager.Instance.DefaultSpecularExponent;
                effect.SetValue("fSpecularExponent", fSpecularExponent);

                effect.SetValue("g_ambientBrightness", TextureManager.Instance.DefaultAmbientBrightness);
                effect.SetValue("g_diffuseBrightness", TextureManager.Instance.DefaultDiffuseBrightness);
                effect.SetValue("g_specularBrightness", TextureManager.Instance.DefaultSpecularBrightness);
            }
            else if (TextureManager.Instance.ModelEffect == TextureManager.ModelEffects.Custom)
            {
                // Custom swaps in the blank texture and TextureManager's colours but keeps the
                // material's own emissive colour.
                textureToUse = TextureManager.Instance.BlankTexture;

                var col = TextureManager.Instance.CustomAmbientColour;
                var c = new Vector4(col.R * inv255, col.G * inv255, col.B * inv255, col.A * inv255);
                effect.SetValue("g_vAmbientColour", c);

                col = TextureManager.Instance.CustomDiffuseColour;
                c = new Vector4(col.R * inv255, col.G * inv255, col.B * inv255, col.A * inv255);
                effect.SetValue("g_vDiffuseColour", c);

                var rawAmbient = GetMaterialEmissiveColour(subsetIndex);
                c = new Vector4(rawAmbient.R * inv255, rawAmbient.G * inv255, rawAmbient.B * inv255, rawAmbient.A * inv255);
                effect.SetValue("g_vEmissiveColour", c);

                col = TextureManager.Instance.CustomSpecularColour;
                c = new Vector4(col.R * inv255, col.G * inv255, col.B * inv255, col.A * inv255);
                effect.SetValue("g_vSpecularColour", c);

                effect.SetValue("fSpecularExponent", TextureManager.Instance.CustomMaterialSpecularExponent);

                effect.SetValue("g_ambientBrightness", TextureManager.Instance.CustomAmbientBrightness);
                effect.SetValue("g_diffuseBrightness", TextureManager.Instance.CustomDiffuseBrightness);
                effect.SetValue("g_specularBrightness", TextureManager.Instance.CustomSpecularBrightness);
            }
            else
            {
                var rawAmbient = GetMaterialAmbientColour(subsetIndex);
                // Averages the three channels into one grey: R 255, G 0, B 0 gives 255 / 765,
                // about 0.333, for all colour channels while alpha keeps the material's.
                var val = (rawAmbient.R + rawAmbient.G + rawAmbient.B) / (255f * 3);
                var c = new Vector4(val, val, val, rawAmbient.A * inv255);
                // Perspex fixes alpha at 0.5 in place of the material alpha.
                if (TextureManager.Instance.ModelEffect == TextureManager.ModelEffects.Perspex)
                    c.W = 0.5f;

                effect.SetValue("g_vAmbientColour", c);
                effect.SetValue("g_vDiffuseColour", c);
                effect.SetValue("g_vSpecularColour", c);  

                rawAmbient = GetMaterialEmissiveColour(subsetIndex);
                val = ((rawAmbient.R + rawAmbient.G + rawAmbient.B) / (255f * 3));
                // Foam brightens emissive by additionalModelEmmisive / 255; a value of 0 leaves it
                // unchanged, and the sum is not clamped.
                if (TextureManager.Instance.ModelEffect == TextureManager.ModelEffects.Foam)
                    val += (additionalModelEmmisive * inv255);
                c = new Vector4(val, val, val, rawAmbient.A * inv255);
                effect.SetValue("g_vEmissiveColour", c);

                // This branch uses fixed exponent and brightness values rather than the material
                // or TextureManager ones.
                effect.SetValue("fSpecularExponent", 100f);

                effect.SetValue("g_ambientBrightness", 1.0f);
                effect.SetValue("g_diffuseBrightness", 0.5f);
                effect.SetValue("g_specularBrightness", 0.5f);
            }

            // A missing or disposed chosen texture is replaced by the blank texture before
            // binding.
            effect.SetTexture("g_txScene", textureToUse != null && !textureToUse.IsDisposed ? textureToUse : TextureManager.Instance.BlankTexture);

            // Commits here as well as in Render's subset loop; both run before DrawSubset.
            effect.CommitChanges();
        }

        private void SetShadowMeshUniforms(Effect effect, Matrix mWorld, Matrix mView)
        {
            // Combines world with the light's view from Lights instead of the camera view passed
            // in.
            Matrix mWorldView = Matrix.Multiply(mWorld, Lights.Instance.View);

            effect.SetValue("g_mWorldView", mWorldView);
        }
    }
}
