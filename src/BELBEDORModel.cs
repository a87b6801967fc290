/*
 * Sets up and renders a model whose parts arrive already split into lists by render pass: opaque,
 * alpha, shadow and distortion, each with static, per-part-animated and GPU-skinned variants, plus
 * a list of lightning segments. Initialize must run once before anything else. It sorts each list,
 * caches effect parameters and techniques, registers effects in the Global lists and creates every
 * animation player. Update then advances the skin player, the per-part players and the lightning
 * timers each frame. The Draw families read that shared state to issue culled, uncullled or
 * hardware-instanced draw calls, and each returns how many parts it submitted.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics.PackedVector;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;

namespace CYLATO
{
    /// <summary>
    /// Render-side model filled from content: the [ContentSerializer] fields are read in, while
    /// players, cached parameters and the instance buffer are built at run time by Initialize and
    /// SetInstances.
    /// </summary>
    public class BELBEDORModel
    {
        /// <summary>
        /// Static opaque parts, drawn with the caller's World by Draw, Draw2 and DrawInstance; the
        /// non-instanced paths cull them against the camera frustum.
        /// </summary>
        [ContentSerializerAttribute]
        private List<ModelPart> modelParts;
        /// <summary>
        /// Opaque parts each moved by their own AnimationPlayer: the player's matrix is multiplied
        /// in front of World before culling and drawing.
        /// </summary>
        [ContentSerializerAttribute]
        private List<ModelPart> modelPartsAnim;
        /// <summary>
        /// Opaque parts skinned through skintexture and the "animation" index parameter; their draw
        /// paths do no frustum culling.
        /// </summary>
        [ContentSerializerAttribute]
        private List<ModelPart> modelPartsSkin;
        /// <summary>
        /// Transparent parts, sorted ascending in Initialize and drawn in two passes per part by
        /// DrawAlpha and DrawAlphaInstance.
        /// </summary>
        [ContentSerializerAttribute]
        private List<ModelPart> modelPartsAlpha;
        [ContentSerializerAttribute]
        private List<ModelPart> modelPartsAlphaAnim;
        /// <summary>
        /// Initialize only calls Initialize(device) on these parts and registers their effects in
        /// Global.listAlphaEffects; it binds no World parameter or technique for them.
        /// </summary>
        [ContentSerializerAttribute]
        private List<ModelPart> modelPartsAlphaSkin;
        /// <summary>
        /// Parts rendered by the DrawShadow family, whose effects go to Global.listShadowEffects
        /// instead of Global.listEffects.
        /// </summary>
        [ContentSerializerAttribute]
        private List<ModelPart> modelPartsShadow;
        [ContentSerializerAttribute]
        private List<ModelPart> modelPartsShadowAnim;
        /// <summary>
        /// Shadow parts bound to the "SkinnedNoInstancing" and "SkinnedHardwareInstancing"
        /// techniques, with their own animation index parameter.
        /// </summary>
        [ContentSerializerAttribute]
        private List<ModelPart> modelPartsShadowSkin;
        /// <summary>
        /// Distortion parts: only World is cached, and each effect's current technique is left as
        /// it was loaded.
        /// </summary>
        [ContentSerializerAttribute]
        private List<ModelPart> modelPartsDistorter;
        [ContentSerializerAttribute]
        private List<ModelPart> modelPartsDistorterAnim;


        /// <summary>
        /// Lightning segments, either fixed between pstart and pend or driven by their own player;
        /// Update toggles their active flag and feeds active ones to Global.eclair.
        /// </summary>
        [ContentSerializerAttribute]
        private List<Lightning> listLightning;


        /// <summary>
        /// Bound to "AnimationTexture" on the first skin and first shadow-skin effect; its size
        /// sets the per-texel steps BoneDelta and RowDelta.
        /// </summary>
        [ContentSerializerAttribute]
        public Texture2D skintexture;


        /// <summary>
        /// When null the model has no skeletal animation, and Initialize, PlayAnim and Update skip
        /// all skin-player work.
        /// </summary>
        [ContentSerializerAttribute]
        private SkinningData skinData;

        /// <summary>
        /// Created in Initialize only when skinData is non-null, so it stays null for unskinned
        /// models.
        /// </summary>
        [ContentSerializerIgnore]
        public SkinAnimationPlayer skinPlayer;
        [ContentSerializerIgnore]
        public SkinAnimation skinclip;



        /// <summary>
        /// "animation" parameter of the first skin part's effect; every skin update writes
        /// skinPlayer.index into it as a float.
        /// </summary>
        private EffectParameter effectAnimIndex;
        /// <summary>
        /// Stays null when there are no shadow-skin parts, which is why each write to it is guarded
        /// by a null check.
        /// </summary>
        private EffectParameter effectShadowAnimIndex;

        /// <summary>
        /// Refreshed from skinPlayer on Initialize, PlayAnim and Update; Bone returns this same
        /// array reference, not a copy.
        /// </summary>
        private Matrix[] bones;
        public Matrix[] Bone
        {
            get { return bones; }
        }

        /// <summary>
        /// Private, so outside code cannot construct the model; instances are expected to come from
        /// reading the content fields above.
        /// </summary>
        private BELBEDORModel()
        {

        }


        /// <summary>
        /// Records the flag given to Initialize; the draw methods still choose NoInstancTech or
        /// InstancTech per call.
        /// </summary>
        private bool Instanced;

        /// <summary>
        /// One per-instance vertex is 64 bytes, four Vector4 rows at offsets 0, 16, 32 and 48 in
        /// BlendWeight slots 0 to 3, i.e. one Matrix per instance; static, so every model shares
        /// it.
        /// </summary>
        private static VertexDeclaration instanceVertexDeclaration = new VertexDeclaration(
       new VertexElement(0, VertexElementFormat.Vector4, VertexElementUsage.BlendWeight, 0),
       new VertexElement(16, VertexElementFormat.Vector4, VertexElementUsage.BlendWeight, 1),
       new VertexElement(32, VertexElementFormat.Vector4, VertexElementUsage.BlendWeight, 2),
       new VertexElement(48, VertexElementFormat.Vector4, VertexElementUsage.BlendWeight, 3));

        /// <summary>
        /// Instance count passed to every DrawInstancedPrimitives call; it is set only by
        /// SetInstances.
        /// </summary>
        private int instancesCount = 0;
        /// <summary>
        /// Grows but never shrinks: SetInstances recreates it only when a larger size is requested.
        /// </summary>
        private DynamicVertexBuffer instanceVertexBuffer;


        /// <summary>
        /// Must run once before Update, PlayAnim or any Draw, because it creates the players and
        /// caches the parameters they use; every list must be non-null, even when empty.
        /// </summary>
        public void Initialize(GraphicsDevice device, bool instanced = false)
        {

            

            Instanced = instanced;
           

            // Each part list gets the same treatment: sort it, initialize each part on the device,
            // cache its World and shadowMap parameters and both techniques, pick the starting
            // technique from the instanced flag, then register the effect.
            if (modelParts.Count > 0)
            {
                // List order after this sort is the order in which the Draw methods submit parts.
                modelParts.Sort(ModelPart.sortDescending());

                for (int i = 0; i < modelParts.Count; i++)
                {
                    // Part initialization comes before the lookups below, which read
                    // meshPart.Effect.
                    modelParts[i].Initialize(device);
                    modelParts[i].WorldParam = modelParts[i].Effect.Parameters["World"];
                    modelParts[i].ShadowMapParam = modelParts[i].Effect.Parameters["shadowMap"];
                    modelParts[i].NoInstancTech = modelParts[i].Effect.Techniques["NoInstancing"];
                    modelParts[i].InstancTech = modelParts[i].Effect.Techniques["HardwareInstancing"];

                    if (!instanced)
                        modelParts[i].Effect.CurrentTechnique = modelParts[i].Effect.Techniques["NoInstancing"];
                    else
                        modelParts[i].Effect.CurrentTechnique = modelParts[i].Effect.Techniques["HardwareInstancing"];

                    // The IndexOf check keeps an effect shared by several parts from being added
                    // to Global.listEffects more than once.
                    if (Global.listEffects.IndexOf(modelParts[i].Effect) == -1)
                        Global.listEffects.Add(modelParts[i].Effect);
                }
            }

            if (modelPartsAnim.Count > 0)
            {
                modelPartsAnim.Sort(ModelPart.sortDescending());

                for (int i = 0; i < modelPartsAnim.Count; i++)
                {
                    modelPartsAnim[i].Initialize(device);
                    modelPartsAnim[i].WorldParam = modelPartsAnim[i].Effect.Parameters["World"];
                    modelPartsAnim[i].ShadowMapParam = modelPartsAnim[i].Effect.Parameters["shadowMap"];
                    modelPartsAnim[i].NoInstancTech = modelPartsAnim[i].Effect.Techniques["NoInstancing"];
                    modelPartsAnim[i].InstancTech = modelPartsAnim[i].Effect.Techniques["HardwareInstancing"];

                    if (!instanced)
                        modelPartsAnim[i].Effect.CurrentTechnique = modelPartsAnim[i].Effect.Techniques["NoInstancing"];
                    else
                        modelPartsAnim[i].Effect.CurrentTechnique = modelPartsAnim[i].Effect.Techniques["HardwareInstancing"];

                    if (Global.listEffects.IndexOf(modelPartsAnim[i].Effect) == -1)
                        Global.listEffects.Add(modelPartsAnim[i].Effect);
                }
            }
            // Skin setup reads the first part's effect for the animation parameters, so it only
            // runs when at least one skin part exists.
            if (modelPartsSkin.Count > 0)
            {
                modelPartsSkin.Sort(ModelPart.sortDescending());

                // Only the first part's "animation" parameter is cached; other skin parts see the
                // updates only if they share that Effect object.
                effectAnimIndex = modelPartsSkin[0].Effect.Parameters["animation"];


                // As with the index, the texture and deltas go to the first part's effect only.
                modelPartsSkin[0].Effect.Parameters["AnimationTexture"].SetValue(skintexture);
                // One over the texture size gives the step between texels, e.g. a width of 256
                // yields 1/256 = 0.00390625.
                modelPartsSkin[0].Effect.Parameters["BoneDelta"].SetValue(1.0f / skintexture.Width);
                modelPartsSkin[0].Effect.Parameters["RowDelta"].SetValue(1.0f / skintexture.Height);


                for (int i = 0; i < modelPartsSkin.Count; i++)
                {
                    modelPartsSkin[i].Initialize(device);
                    modelPartsSkin[i].WorldParam = modelPartsSkin[i].Effect.Parameters["World"];
                    modelPartsSkin[i].ShadowMapParam = modelPartsSkin[i].Effect.Parameters["shadowMap"];
                    modelPartsSkin[i].NoInstancTech = modelPartsSkin[i].Effect.Techniques["NoInstancing"];
                    modelPartsSkin[i].InstancTech = modelPartsSkin[i].Effect.Techniques["HardwareInstancing"];

                    if (!instanced)
                        modelPartsSkin[i].Effect.CurrentTechnique = modelPartsSkin[i].Effect.Techniques["NoInstancing"];
                    else
                        modelPartsSkin[i].Effect.CurrentTechnique = modelPartsSkin[i].Effect.Techniques["HardwareInstancing"];

                    if (Global.listEffects.IndexOf(modelPartsSkin[i].Effect) == -1)
                        Global.listEffects.Add(modelPartsSkin[i].Effect);
                }
            }
            // Alpha lists use sortAscending where the opaque and shadow lists use sortDescending,
            // which reverses their draw order relative to those lists.
            if (modelPartsAlpha.Count > 0)
            {
                modelPartsAlpha.Sort(ModelPart.sortAscending());
                for (int i = 0; i < modelPartsAlpha.Count; i++)
                {
                    modelPartsAlpha[i].Initialize(device);
                    modelPartsAlpha[i].WorldParam = modelPartsAlpha[i].Effect.Parameters["World"];
                    // No shadowMap parameter is cached for alpha parts; the alpha draw methods
                    // never set one.
                    modelPartsAlpha[i].NoInstancTech = modelPartsAlpha[i].Effect.Techniques["NoInstancing"];
                    modelPartsAlpha[i].InstancTech = modelPartsAlpha[i].Effect.Techniques["HardwareInstancing"];

                    if (!instanced)
                        modelPartsAlpha[i].Effect.CurrentTechnique = modelPartsAlpha[i].Effect.Techniques["NoInstancing"];
                    else
                        modelPartsAlpha[i].Effect.CurrentTechnique = modelPartsAlpha[i].Effect.Techniques["HardwareInstancing"];

                    // Alpha effects go to a separate global list from the opaque ones.
                    if (Global.listAlphaEffects.IndexOf(modelPartsAlpha[i].Effect) == -1)
                        Global.listAlphaEffects.Add(modelPartsAlpha[i].Effect);
                }
            }
            if (modelPartsAlphaAnim.Count > 0)
            {
                modelPartsAlphaAnim.Sort(ModelPart.sortAscending());
                for (int i = 0; i < modelPartsAlphaAnim.Count; i++)
                {
                    modelPartsAlphaAnim[i].Initialize(device);
                    modelPartsAlphaAnim[i].WorldParam = modelPartsAlphaAnim[i].Effect.Parameters["World"];
                    modelPartsAlphaAnim[i].NoInstancTech = modelPartsAlphaAnim[i].Effect.Techniques["NoInstancing"];
                    modelPartsAlphaAnim[i].InstancTech = modelPartsAlphaAnim[i].Effect.Techniques["HardwareInstancing"];

                    if (!instanced)
                        modelPartsAlphaAnim[i].Effect.CurrentTechnique = modelPartsAlphaAnim[i].Effect.Techniques["NoInstancing"];
                    else
                        modelPartsAlphaAnim[i].Effect.CurrentTechnique = modelPartsAlphaAnim[i].Effect.Techniques["HardwareInstancing"];

                    if (Global.listAlphaEffects.IndexOf(modelPartsAlphaAnim[i].Effect) == -1)
                        Global.listAlphaEffects.Add(modelPartsAlphaAnim[i].Effect);
                }
            }
            // Alpha-skin parts get neither cached parameters nor a technique choice here, only
            // initialization and registration.
            if (modelPartsAlphaSkin.Count > 0)
            {
                modelPartsAlphaSkin.Sort(ModelPart.sortAscending());
                for (int i = 0; i < modelPartsAlphaSkin.Count; i++)
                {
                   
                    modelPartsAlphaSkin[i].Initialize(device);

                    if (Global.listAlphaEffects.IndexOf(modelPartsAlphaSkin[i].Effect) == -1)
                        Global.listAlphaEffects.Add(modelPartsAlphaSkin[i].Effect);
                }
            }
            // Shadow parts cache World and techniques but no shadowMap parameter, since the shadow
            // draw methods do not take a shadow map.
            if (modelPartsShadow.Count > 0)
            {
                modelPartsShadow.Sort(ModelPart.sortDescending());

                for (int i = 0; i < modelPartsShadow.Count; i++)
                {
                    modelPartsShadow[i].Initialize(device);
                    modelPartsShadow[i].WorldParam = modelPartsShadow[i].Effect.Parameters["World"];
                    modelPartsShadow[i].NoInstancTech = modelPartsShadow[i].Effect.Techniques["NoInstancing"];
                    modelPartsShadow[i].InstancTech = modelPartsShadow[i].Effect.Techniques["HardwareInstancing"];

                    if (!instanced)
                        modelPartsShadow[i].Effect.CurrentTechnique = modelPartsShadow[i].Effect.Techniques["NoInstancing"];
                    else
                        modelPartsShadow[i].Effect.CurrentTechnique = modelPartsShadow[i].Effect.Techniques["HardwareInstancing"];

                    if (Global.listShadowEffects.IndexOf(modelPartsShadow[i].Effect) == -1)
                        Global.listShadowEffects.Add(modelPartsShadow[i].Effect);
                }
            }
            if (modelPartsShadowAnim.Count > 0)
            {
                modelPartsShadowAnim.Sort(ModelPart.sortDescending());

                for (int i = 0; i < modelPartsShadowAnim.Count; i++)
                {
                    modelPartsShadowAnim[i].Initialize(device);
                    modelPartsShadowAnim[i].WorldParam = modelPartsShadowAnim[i].Effect.Parameters["World"];
                    modelPartsShadowAnim[i].NoInstancTech = modelPartsShadowAnim[i].Effect.Techniques["NoInstancing"];
                    modelPartsShadowAnim[i].InstancTech = modelPartsShadowAnim[i].Effect.Techniques["HardwareInstancing"];

                    if (!instanced)
                        modelPartsShadowAnim[i].Effect.CurrentTechnique = modelPartsShadowAnim[i].Effect.Techniques["NoInstancing"];
                    else
                        modelPartsShadowAnim[i].Effect.CurrentTechnique = modelPartsShadowAnim[i].Effect.Techniques["HardwareInstancing"];

                    if (Global.listShadowEffects.IndexOf(modelPartsShadowAnim[i].Effect) == -1)
                        Global.listShadowEffects.Add(modelPartsShadowAnim[i].Effect);
                }
            }
            if (modelPartsShadowSkin.Count > 0)
            {
                modelPartsShadowSkin.Sort(ModelPart.sortDescending());

                // Cached separately from effectAnimIndex so skin updates can drive the shadow-skin
                // effect too.
                effectShadowAnimIndex = modelPartsShadowSkin[0].Effect.Parameters["animation"];


                modelPartsShadowSkin[0].Effect.Parameters["AnimationTexture"].SetValue(skintexture);
                modelPartsShadowSkin[0].Effect.Parameters["BoneDelta"].SetValue(1.0f / skintexture.Width);
                modelPartsShadowSkin[0].Effect.Parameters["RowDelta"].SetValue(1.0f / skintexture.Height);


                for (int i = 0; i < modelPartsShadowSkin.Count; i++)
                {
                    modelPartsShadowSkin[i].Initialize(device);
                    modelPartsShadowSkin[i].WorldParam = modelPartsShadowSkin[i].Effect.Parameters["World"];
                    // Shadow skin is the only list bound to the "Skinned..." technique names
                    // instead of "NoInstancing" and "HardwareInstancing".
                    modelPartsShadowSkin[i].NoInstancTech = modelPartsShadowSkin[i].Effect.Techniques["SkinnedNoInstancing"];
                    modelPartsShadowSkin[i].InstancTech = modelPartsShadowSkin[i].Effect.Techniques["SkinnedHardwareInstancing"];

                    if (!instanced)
                        modelPartsShadowSkin[i].Effect.CurrentTechnique = modelPartsShadowSkin[i].Effect.Techniques["SkinnedNoInstancing"];
                    else
                        modelPartsShadowSkin[i].Effect.CurrentTechnique = modelPartsShadowSkin[i].Effect.Techniques["SkinnedHardwareInstancing"];

                    if (Global.listShadowEffects.IndexOf(modelPartsShadowSkin[i].Effect) == -1)
                        Global.listShadowEffects.Add(modelPartsShadowSkin[i].Effect);
                }
            }
            // Distorters are sorted and registered, but only World is cached and no technique is
            // chosen.
            if (modelPartsDistorter.Count > 0)
            {
                modelPartsDistorter.Sort(ModelPart.sortDescending());

                for (int i = 0; i < modelPartsDistorter.Count; i++)
                {
                    modelPartsDistorter[i].Initialize(device);
                    modelPartsDistorter[i].WorldParam = modelPartsDistorter[i].Effect.Parameters["World"];

                    if (Global.listDistortEffects.IndexOf(modelPartsDistorter[i].Effect) == -1)
                        Global.listDistortEffects.Add(modelPartsDistorter[i].Effect);
                }
            }
            if (modelPartsDistorterAnim.Count > 0)
            {
                modelPartsDistorterAnim.Sort(ModelPart.sortDescending());

                for (int i = 0; i < modelPartsDistorterAnim.Count; i++)
                {
                    modelPartsDistorterAnim[i].Initialize(device);
                    modelPartsDistorterAnim[i].WorldParam = modelPartsDistorterAnim[i].Effect.Parameters["World"];

                    if (Global.listDistortEffects.IndexOf(modelPartsDistorterAnim[i].Effect) == -1)
                        Global.listDistortEffects.Add(modelPartsDistorterAnim[i].Effect);
                }
            }

            // Each animated part gets its own player started on its "anim01" clip; the zero-time
            // Update poses it so GetBoneTransforms is valid before the first frame's Update.
            for (int i = 0; i < modelPartsAnim.Count; i++)
            {
                modelPartsAnim[i].animPlayer = new AnimationPlayer(modelPartsAnim[i].animData);
                modelPartsAnim[i].animclip = modelPartsAnim[i].animData.Animation["anim01"];
                modelPartsAnim[i].animPlayer.StartAnim(modelPartsAnim[i].animclip);
                modelPartsAnim[i].animPlayer.Update(TimeSpan.FromMilliseconds(0), true);
            }

            for (int i = 0; i < modelPartsAlphaAnim.Count; i++)
            {
                modelPartsAlphaAnim[i].animPlayer = new AnimationPlayer(modelPartsAlphaAnim[i].animData);
                modelPartsAlphaAnim[i].animclip = modelPartsAlphaAnim[i].animData.Animation["anim01"];
                modelPartsAlphaAnim[i].animPlayer.StartAnim(modelPartsAlphaAnim[i].animclip);
                modelPartsAlphaAnim[i].animPlayer.Update(TimeSpan.FromMilliseconds(0), true);
            }

            for (int i = 0; i < modelPartsShadowAnim.Count; i++)
            {
                modelPartsShadowAnim[i].animPlayer = new AnimationPlayer(modelPartsShadowAnim[i].animData);
                modelPartsShadowAnim[i].animclip = modelPartsShadowAnim[i].animData.Animation["anim01"];
                modelPartsShadowAnim[i].animPlayer.StartAnim(modelPartsShadowAnim[i].animclip);
                modelPartsShadowAnim[i].animPlayer.Update(TimeSpan.FromMilliseconds(0), true);
            }
            for (int i = 0; i < modelPartsDistorterAnim.Count; i++)
            {
                modelPartsDistorterAnim[i].animPlayer = new AnimationPlayer(modelPartsDistorterAnim[i].animData);
                modelPartsDistorterAnim[i].animclip = modelPartsDistorterAnim[i].animData.Animation["anim01"];
                modelPartsDistorterAnim[i].animPlayer.StartAnim(modelPartsDistorterAnim[i].animclip);
                modelPartsDistorterAnim[i].animPlayer.Update(TimeSpan.FromMilliseconds(0), true);
            }
           

            // Lightning timers restart at zero here; Update later advances current and toggles
            // active.
            for (int i = 0; i < listLightning.Count; i++)
            {
                listLightning[i].current = TimeSpan.FromMilliseconds(0);

                // A segment whose start is later than zero begins inactive; for example start 300
                // ms gives 300 > 0, so active is false. Only this check reads start.
                if (listLightning[i].start > listLightning[i].current)
                    listLightning[i].active = false;
                else
                    listLightning[i].active = true;

                // Segments without animation data keep using their fixed pstart and pend.
                if (listLightning[i].animData != null)
                {
                    listLightning[i].animPlayer = new lightningAnimationPlayer(listLightning[i].animData);
                    listLightning[i].animclip = listLightning[i].animData.Animation["anim01"];
                    listLightning[i].animPlayer.StartAnim(listLightning[i].animclip);
                    // Updating with current, which is zero here, poses the lightning player at the
                    // clip's start.
                    listLightning[i].animPlayer.Update(listLightning[i].current, true);
                }
            }


            // The skin branch needs effectAnimIndex, which the skin-part block above sets only
            // when modelPartsSkin is non-empty.
            if (skinData != null)
            {
                skinPlayer = new SkinAnimationPlayer(skinData);
                skinclip = skinData.Animation["anim01"];
                skinPlayer.StartAnim(skinclip);
                skinPlayer.Update(TimeSpan.FromMilliseconds(0), true);
                // bones takes the player's transforms right away so Bone is usable before the
                // first Update.
                bones = skinPlayer.GetBoneTransforms();
                // The shader reads the player index as a float, hence the cast.
                effectAnimIndex.SetValue((float)skinPlayer.index);
                if (effectShadowAnimIndex != null) effectShadowAnimIndex.SetValue((float)skinPlayer.index);
            }
        }
        /// <summary>
        /// Switches the skeletal clip by name and restarts it at time zero; bones and the shader
        /// index update at once, so the next draw already shows the new clip.
        /// </summary>
        public void PlayAnim(string name)
        {
            if (skinData != null)
            {
                skinclip = skinData.Animation[name];
                skinPlayer.StartAnim(skinclip);
                skinPlayer.Update(TimeSpan.FromMilliseconds(0), true);
                bones = skinPlayer.GetBoneTransforms();
                effectAnimIndex.SetValue((float)skinPlayer.index);
                if (effectShadowAnimIndex != null) effectShadowAnimIndex.SetValue((float)skinPlayer.index);
            }
        }

        public void LoadContent()
        {

        }

        /// <summary>
        /// Per-frame step: advances the skin player, every per-part player and the lightning timers
        /// by the same elapsed game time.
        /// </summary>
        public void Update(GameTime gameTime)
        {
            if (skinData != null)
            {
                // The true argument is passed on every call in this class; its meaning belongs to
                // SkinAnimationPlayer.
                skinPlayer.Update(gameTime.ElapsedGameTime, true);
                bones = skinPlayer.GetBoneTransforms();
                // The index is pushed each frame because the skin shaders select their animation
                // data from it.
                effectAnimIndex.SetValue((float)skinPlayer.index);
                if (effectShadowAnimIndex != null) effectShadowAnimIndex.SetValue((float)skinPlayer.index);
            }


            // Per-part players are advanced here only; the draw methods just read their current
            // matrices.
            for (int i = 0; i < modelPartsAnim.Count; i++)
            {
                modelPartsAnim[i].animPlayer.Update(gameTime.ElapsedGameTime, true);
            }
            for (int i = 0; i < modelPartsAlphaAnim.Count; i++)
            {
                modelPartsAlphaAnim[i].animPlayer.Update(gameTime.ElapsedGameTime, true);
            }
            for (int i = 0; i < modelPartsShadowAnim.Count; i++)
            {
                modelPartsShadowAnim[i].animPlayer.Update(gameTime.ElapsedGameTime, true);
            }
            for (int i = 0; i < modelPartsDistorterAnim.Count; i++)
            {
                modelPartsDistorterAnim[i].animPlayer.Update(gameTime.ElapsedGameTime, true);
            }
            
            for (int i = 0; i < listLightning.Count; i++)
            {
                // A zero duration disables toggling, so such a segment keeps the active state
                // Initialize gave it.
                if (listLightning[i].duration != TimeSpan.Zero)
                {
                    listLightning[i].current += gameTime.ElapsedGameTime;

                    // Subtracting duration keeps the overshoot: duration 500 ms, current 480 ms,
                    // elapsed 40 ms gives 520 ms, which becomes 20 ms while active flips.
                    if (listLightning[i].current >= listLightning[i].duration)
                    {
                        listLightning[i].current -= listLightning[i].duration;

                        if (listLightning[i].active == true)
                            listLightning[i].active = false;
                        else
                            listLightning[i].active = true;
                    }
                }

                // Animated segments advance their player even while inactive, so their motion
                // continues across on/off phases.
                if (listLightning[i].animData != null)
                {
                    listLightning[i].animPlayer.Update(gameTime.ElapsedGameTime, true);
                    if (listLightning[i].active == true)
                    {
                        // Every active segment calls Global.eclair.Generate2 each frame with its
                        // current endpoints.
                        Global.eclair.Generate2(listLightning[i].animPlayer.GetP1(), listLightning[i].animPlayer.GetP2());
                    }
                }
                else
                {
                    if (listLightning[i].active == true)
                    {
                        Global.eclair.Generate2(listLightning[i].pstart, listLightning[i].pend);
                    }
                }
            }
        }
        /// <summary>
        /// Returns true as soon as an active segment passes within a squared distance of 2000/5 =
        /// 400 (distance 20) of the indexed player's position; d receives the closest point on the
        /// last segment tested, or stays Vector3.Zero if none is active.
        /// </summary>
        public bool testLightningProximity(int index, out Vector3 d)
        {
            float t = 0;
            d = Vector3.Zero;

            // Segments are tested in list order and the first hit ends the search, so d then
            // belongs to that segment.
            for (int i = 0; i < listLightning.Count; i++)
            {
                if (listLightning[i].animData != null)
                {
                    if (listLightning[i].active == true)
                    {
                        // Animated segments are tested at their current player endpoints, matching
                        // what Update last passed to Generate2.
                        Intersection.ClosestPointOnSegment(Global.players[index].Position, listLightning[i].animPlayer.GetP1(), listLightning[i].animPlayer.GetP2(), out t, out d);
                        Vector3 temp = d - Global.players[index].Position;

                        float length = temp.LengthSquared();

                        // Squared lengths avoid a square root; e.g. player at the origin and
                        // segment from (-50,10,0) to (50,10,0): closest point (0,10,0), squared
                        // distance 100 < 400, so true.
                        if (length < 2000.0f / 5.0f)
                            return true;
                    }
                }
                else
                {
                    if (listLightning[i].active == true)
                    {
                        // Fixed segments use the same test against pstart and pend.
                        Intersection.ClosestPointOnSegment(Global.players[index].Position, listLightning[i].pstart, listLightning[i].pend, out t, out d);
                        Vector3 temp = d - Global.players[index].Position;

                        float length = temp.LengthSquared();

                        if (length < 2000.0f / 5.0f)
                            return true;
                    }
                }
            }


            return false;
        }

        /// <summary>
        /// Uploads the per-instance matrices used by every Instance draw method; size is how many
        /// of them are drawn and copied, and it must not exceed instances.Length.
        /// </summary>
        public void SetInstances(GraphicsDevice GraphicsDevice, Matrix[] instances, int size)
        {
            instancesCount = size;

            // The buffer is rebuilt only when size exceeds its capacity; smaller sizes reuse it.
            if (instanceVertexBuffer == null || size > instanceVertexBuffer.VertexCount)
            {
                if (instanceVertexBuffer != null)
                    instanceVertexBuffer.Dispose();

                // Capacity comes from instances.Length rather than size, so later calls up to that
                // length reuse the buffer.
                instanceVertexBuffer = new DynamicVertexBuffer(GraphicsDevice, instanceVertexDeclaration,
                                                               instances.Length, BufferUsage.WriteOnly);
            }


            // Transfer the latest instance transform matrices into the instanceVertexBuffer.
            instanceVertexBuffer.SetData(instances, 0, size, SetDataOptions.Discard);
        }

        /// <summary>
        /// Non-instanced opaque draw: static parts, then skin parts, then animated parts, with the
        /// counts summed.
        /// </summary>
        public int Draw(Matrix World, RenderTarget2D shadowmap)
        {
            int a = 0;

            a += _Draw(World, shadowmap);
            a += _DrawSkin(World, shadowmap);
            a += _DrawAnim(World, shadowmap);
            return a;
        }

        /// <summary>
        /// Draws the static parts that pass a two-step frustum test and returns how many were
        /// submitted.
        /// </summary>
        private int _Draw(Matrix World, RenderTarget2D shadowmap)
        {
            int partsDrawn = 0;

            for (int i = 0; i < modelParts.Count; i++)
            {
                ModelPart meshPart = modelParts[i];

                BoundingSphere bs = meshPart.bs;
                // bs is a struct copy, so moving its center leaves the part's stored sphere
                // untouched; only the center is transformed, the radius is kept.
                bs.Center = Vector3.Transform(bs.Center, World);

                // The cheap sphere test rejects parts first; only survivors get the box test.
                if (Global.cam.frustum.Contains(bs) != ContainmentType.Disjoint)
                {
                    // The box keeps its original half-size and only its center is moved: bounds
                    // (0,0,0)-(2,4,6) have half-size (1,2,3) and center (1,2,3); a World
                    // translation of (10,0,0) gives (10,0,0)-(12,4,6).
                    BoundingBox bb = meshPart.bb;
                    Vector3 boxsize = (bb.Max - bb.Min) / 2;
                    Vector3 boxcenter = bb.Min + boxsize;
                    boxcenter = Vector3.Transform(boxcenter, World);
                    bb.Min = boxcenter - boxsize;
                    bb.Max = boxcenter + boxsize;

                    if (Global.cam.frustum.Contains(bb) != ContainmentType.Disjoint)
                    {
                        partsDrawn++;
                        Effect effect = meshPart.Effect;
                        
                        // World and the shadow map are set per part because the same effect may
                        // serve several parts.
                        meshPart.WorldParam.SetValue(World);
                        meshPart.ShadowMapParam.SetValue(shadowmap);
                        // The technique is forced to non-instanced here, whatever Initialize
                        // selected.
                        effect.CurrentTechnique = meshPart.NoInstancTech;

                        GraphicsDevice graph = effect.GraphicsDevice;
                        graph.SetVertexBuffer(meshPart.VertexBuffer);
                        graph.Indices = meshPart.IndexBuffer;

                        // Every pass of the technique redraws the full index range of the part.
                        for (int j = 0; j < effect.CurrentTechnique.Passes.Count; j++)
                        {
                            effect.CurrentTechnique.Passes[j].Apply();
                            graph.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, meshPart.VertexCount, 0, meshPart.TriangleCount);
                        }
                    }
                }
            }

            return partsDrawn;
        }
        /// <summary>
        /// Same as _Draw, but each part's world is its player matrix times World, and culling uses
        /// that combined matrix.
        /// </summary>
        private int _DrawAnim(Matrix World, RenderTarget2D shadowmap)
        {
            int partsDrawn = 0;
            for (int i = 0; i < modelPartsAnim.Count; i++)
            {
                ModelPart meshPart = modelPartsAnim[i];
                // With row-vector XNA matrices the player transform is applied first, then World.
                Matrix Local = meshPart.animPlayer.GetBoneTransforms() * World;
              
                BoundingSphere bs = meshPart.bs;
                bs.Center = Vector3.Transform(bs.Center, Local);

                if (Global.cam.frustum.Contains(bs) != ContainmentType.Disjoint)
                {
                    BoundingBox bb = meshPart.bb;
                    Vector3 boxsize = (bb.Max - bb.Min) / 2;
                    Vector3 boxcenter = bb.Min + boxsize;
                    boxcenter = Vector3.Transform(boxcenter, Local);
                    bb.Min = boxcenter - boxsize;
                    bb.Max = boxcenter + boxsize;

                    if (Global.cam.frustum.Contains(bb) != ContainmentType.Disjoint)
                    {
                        partsDrawn++;


                        Effect effect = meshPart.Effect;
                        meshPart.WorldParam.SetValue(Local);
                        meshPart.ShadowMapParam.SetValue(shadowmap);
                        effect.CurrentTechnique = meshPart.NoInstancTech;

                        GraphicsDevice graph = effect.GraphicsDevice;
                        graph.SetVertexBuffer(meshPart.VertexBuffer);
                        graph.Indices = meshPart.IndexBuffer;

                        for (int j = 0; j < effect.CurrentTechnique.Passes.Count; j++)
                        {
                            effect.CurrentTechnique.Passes[j].Apply();
                            graph.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, meshPart.VertexCount, 0, meshPart.TriangleCount);
                        }
                    }
                }

            }
            return partsDrawn;
        }
        /// <summary>
        /// Skin parts are drawn and counted with no culling, with World and the shadow map set on
        /// each part's effect.
        /// </summary>
        private int _DrawSkin(Matrix World, RenderTarget2D shadowmap)
        {
            int partsDrawn = 0;

            if (modelPartsSkin.Count > 0)
            {
                for (int i = 0; i < modelPartsSkin.Count; i++)
                {
                    partsDrawn++;

                    ModelPart meshPart = modelPartsSkin[i];
                    Effect effect = meshPart.Effect;
                    
                    meshPart.WorldParam.SetValue(World);
                    meshPart.ShadowMapParam.SetValue(shadowmap);
                    effect.CurrentTechnique = meshPart.NoInstancTech;

                    GraphicsDevice graph = effect.GraphicsDevice;
                    graph.SetVertexBuffer(meshPart.VertexBuffer);
                    graph.Indices = meshPart.IndexBuffer;

                    for (int j = 0; j < effect.CurrentTechnique.Passes.Count; j++)
                    {
                        effect.CurrentTechnique.Passes[j].Apply();
                        graph.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, meshPart.VertexCount, 0, meshPart.TriangleCount);
                    }
                }
            }
            return partsDrawn;
        }

        /// <summary>
        /// Draws the same parts as Draw but through the caller's effect; only its World parameter
        /// and, for animated and skin parts, its technique are set.
        /// </summary>
        public int Draw2(Matrix World, RenderTarget2D shadowmap , Effect neweffect)
        {
            int a = 0;

            a += _Draw2(World, shadowmap, neweffect);
            a += _DrawSkin2(World, shadowmap, neweffect);
            a += _DrawAnim2(World, shadowmap, neweffect);
            return a;
        }

        /// <summary>
        /// Culling matches _Draw; the caller's effect is used with whatever technique it currently
        /// has.
        /// </summary>
        private int _Draw2(Matrix World, RenderTarget2D shadowmap, Effect neweffect)
        {
            int partsDrawn = 0;

            for (int i = 0; i < modelParts.Count; i++)
            {
                ModelPart meshPart = modelParts[i];

                BoundingSphere bs = meshPart.bs;
                bs.Center = Vector3.Transform(bs.Center, World);

                if (Global.cam.frustum.Contains(bs) != ContainmentType.Disjoint)
                {
                    BoundingBox bb = meshPart.bb;
                    Vector3 boxsize = (bb.Max - bb.Min) / 2;
                    Vector3 boxcenter = bb.Min + boxsize;
                    boxcenter = Vector3.Transform(boxcenter, World);
                    bb.Min = boxcenter - boxsize;
                    bb.Max = boxcenter + boxsize;

                    if (Global.cam.frustum.Contains(bb) != ContainmentType.Disjoint)
                    {
                        partsDrawn++;
                        Effect effect = neweffect;

                        // The parameter is looked up by name on each draw instead of being cached.
                        effect.Parameters["World"].SetValue(World);

                        GraphicsDevice graph = effect.GraphicsDevice;
                        graph.SetVertexBuffer(meshPart.VertexBuffer);
                        graph.Indices = meshPart.IndexBuffer;

                        for (int j = 0; j < effect.CurrentTechnique.Passes.Count; j++)
                        {
                            effect.CurrentTechnique.Passes[j].Apply();
                            graph.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, meshPart.VertexCount, 0, meshPart.TriangleCount);
                        }
                    }
                }
            }

            return partsDrawn;
        }
        /// <summary>
        /// Animated parts through the caller's effect, which must have a "NoInstancing" technique
        /// and a "World" parameter.
        /// </summary>
        private int _DrawAnim2(Matrix World, RenderTarget2D shadowmap, Effect neweffect)
        {
            int partsDrawn = 0;
            for (int i = 0; i < modelPartsAnim.Count; i++)
            {
                ModelPart meshPart = modelPartsAnim[i];
                Matrix Local = meshPart.animPlayer.GetBoneTransforms() * World;
                BoundingSphere bs = meshPart.bs;
                bs.Center = Vector3.Transform(bs.Center, Local);

                if (Global.cam.frustum.Contains(bs) != ContainmentType.Disjoint)
                {
                    BoundingBox bb = meshPart.bb;
                    Vector3 boxsize = (bb.Max - bb.Min) / 2;
                    Vector3 boxcenter = bb.Min + boxsize;
                    boxcenter = Vector3.Transform(boxcenter, Local);
                    bb.Min = boxcenter - boxsize;
                    bb.Max = boxcenter + boxsize;

                    if (Global.cam.frustum.Contains(bb) != ContainmentType.Disjoint)
                    {
                        partsDrawn++;

                        Effect effect = neweffect;
                        effect.Parameters["World"].SetValue(Local);
                        // Switching neweffect's technique here also changes it for later draws by
                        // the caller.
                        effect.CurrentTechnique = effect.Techniques["NoInstancing"];

                        GraphicsDevice graph = effect.GraphicsDevice;
                        graph.SetVertexBuffer(meshPart.VertexBuffer);
                        graph.Indices = meshPart.IndexBuffer;

                        for (int j = 0; j < effect.CurrentTechnique.Passes.Count; j++)
                        {
                            effect.CurrentTechnique.Passes[j].Apply();
                            graph.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, meshPart.VertexCount, 0, meshPart.TriangleCount);
                        }
                    }
                }

            }
            return partsDrawn;
        }
        /// <summary>
        /// Skin parts through the caller's effect, again without culling.
        /// </summary>
        private int _DrawSkin2(Matrix World, RenderTarget2D shadowmap, Effect neweffect)
        {
            int partsDrawn = 0;

            if (modelPartsSkin.Count > 0)
            {
                for (int i = 0; i < modelPartsSkin.Count; i++)
                {
                    partsDrawn++;

                    ModelPart meshPart = modelPartsSkin[i];
                    Effect effect = neweffect;

                    effect.Parameters["World"].SetValue(World);
                    effect.CurrentTechnique = effect.Techniques["NoInstancing"];

                    GraphicsDevice graph = effect.GraphicsDevice;
                    graph.SetVertexBuffer(meshPart.VertexBuffer);
                    graph.Indices = meshPart.IndexBuffer;

                    for (int j = 0; j < effect.CurrentTechnique.Passes.Count; j++)
                    {
                        effect.CurrentTechnique.Passes[j].Apply();
                        graph.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, meshPart.VertexCount, 0, meshPart.TriangleCount);
                    }
                }
            }
            return partsDrawn;
        }



        /// <summary>
        /// Instanced opaque draw; SetInstances must have run first so the instance buffer and count
        /// exist.
        /// </summary>
        public int DrawInstance(Matrix World, RenderTarget2D shadowmap)
        {
            int a = 0;
            a += _DrawInstance(World, shadowmap);
            a += _DrawSkinInstance(World, shadowmap);
            a += _DrawAnimInstance(World, shadowmap);
            return a;
        }

        /// <summary>
        /// No culling is done here: every part is drawn instancesCount times.
        /// </summary>
        private int _DrawInstance(Matrix World, RenderTarget2D shadowmap)
        {
            int partsDrawn = 0;

            for (int i = 0; i < modelParts.Count; i++)
            {
                ModelPart meshPart = modelParts[i];

                partsDrawn++;
                Effect effect = meshPart.Effect;

                meshPart.WorldParam.SetValue(World);
                meshPart.ShadowMapParam.SetValue(shadowmap);
                effect.CurrentTechnique = meshPart.InstancTech;

                GraphicsDevice graph = effect.GraphicsDevice;
                // Stream 0 holds the part's vertices; stream 1 holds the instance matrices,
                // advanced once per instance by the frequency 1.
                graph.SetVertexBuffers(
                                       new VertexBufferBinding(meshPart.VertexBuffer, 0, 0),
                                       new VertexBufferBinding(instanceVertexBuffer, 0, 1));


                graph.Indices = meshPart.IndexBuffer;

               

                for (int j = 0; j < effect.CurrentTechnique.Passes.Count; j++)
                {
                    effect.CurrentTechnique.Passes[j].Apply();
                   
                    
                 
                    // The shader combines World with each instance's matrix from stream 1.
                    graph.DrawInstancedPrimitives(PrimitiveType.TriangleList, 0, 0, meshPart.VertexCount, 0, meshPart.TriangleCount, instancesCount);
                   
                }
            }

            return partsDrawn;
        }
        /// <summary>
        /// Animated parts instanced with their player matrix folded into World, so every instance
        /// shares the part's current pose.
        /// </summary>
        private int _DrawAnimInstance(Matrix World, RenderTarget2D shadowmap)
        {
            int partsDrawn = 0;
            for (int i = 0; i < modelPartsAnim.Count; i++)
            {
                ModelPart meshPart = modelPartsAnim[i];
                Matrix Local = meshPart.animPlayer.GetBoneTransforms() * World;
                partsDrawn++;

                Effect effect = meshPart.Effect;
                meshPart.WorldParam.SetValue(Local);
                meshPart.ShadowMapParam.SetValue(shadowmap);
                effect.CurrentTechnique = meshPart.InstancTech;

                GraphicsDevice graph = effect.GraphicsDevice;
                graph.SetVertexBuffers(
                                       new VertexBufferBinding(meshPart.VertexBuffer, 0, 0),
                                       new VertexBufferBinding(instanceVertexBuffer, 0, 1));


                graph.Indices = meshPart.IndexBuffer;

                for (int j = 0; j < effect.CurrentTechnique.Passes.Count; j++)
                {
                    effect.CurrentTechnique.Passes[j].Apply();
                    graph.DrawInstancedPrimitives(PrimitiveType.TriangleList, 0, 0, meshPart.VertexCount, 0, meshPart.TriangleCount, instancesCount);
                    
                }


            }
            return partsDrawn;
        }
        /// <summary>
        /// Skin parts instanced with their cached effect and the HardwareInstancing technique
        /// selected.
        /// </summary>
        private int _DrawSkinInstance(Matrix World, RenderTarget2D shadowmap)
        {       
            int partsDrawn = 0;

            if (modelPartsSkin.Count > 0)
            {
                for (int i = 0; i < modelPartsSkin.Count; i++)
                {
                    partsDrawn++;

                    ModelPart meshPart = modelPartsSkin[i];
                    Effect effect = meshPart.Effect;

                    meshPart.WorldParam.SetValue(World);
                    meshPart.ShadowMapParam.SetValue(shadowmap);
                    effect.CurrentTechnique = meshPart.InstancTech;

                    GraphicsDevice graph = effect.GraphicsDevice;
                    graph.SetVertexBuffers(
                                       new VertexBufferBinding(meshPart.VertexBuffer, 0, 0),
                                       new VertexBufferBinding(instanceVertexBuffer, 0, 1));

                    graph.Indices = meshPart.IndexBuffer;

                    for (int j = 0; j < effect.CurrentTechnique.Passes.Count; j++)
                    {
                        effect.CurrentTechnique.Passes[j].Apply();
                        graph.DrawInstancedPrimitives(PrimitiveType.TriangleList, 0, 0, meshPart.VertexCount, 0, meshPart.TriangleCount, instancesCount);
                        
                    }
                }
            }
            return partsDrawn;
        }

        /// <summary>
        /// Draws alpha parts, static then animated; alpha-skin parts are not drawn here.
        /// </summary>
        public int DrawAlpha(Matrix World)
        {
            int a = 0;
            a += _DrawAlpha(World);
            a += _DrawAlphaAnim(World);
            return a;
        }

        /// <summary>
        /// Each part uses two fixed passes, so its technique must have at least two passes.
        /// </summary>
        private int _DrawAlpha(Matrix World)
        {
            int partsDrawn = 0;

            for (int i = 0; i < modelPartsAlpha.Count; i++)
            {
                ModelPart meshPart = modelPartsAlpha[i];

                partsDrawn++;
                Effect effect = meshPart.Effect;
                meshPart.WorldParam.SetValue(World);

                GraphicsDevice graph = effect.GraphicsDevice;
                // Pass 0 draws with opaque blending and depth writes so the part fills the depth
                // buffer.
                graph.BlendState = BlendState.Opaque;
                graph.DepthStencilState = DepthStencilState.Default;

                graph.SetVertexBuffer(meshPart.VertexBuffer);
                graph.Indices = meshPart.IndexBuffer;

                effect.CurrentTechnique.Passes[0].Apply();
                graph.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, meshPart.VertexCount, 0, meshPart.TriangleCount);

                // Pass 1 then blends non-premultiplied over that result with depth read only; this
                // state is still set on the device when the method returns.
                graph.BlendState = BlendState.NonPremultiplied;
                graph.DepthStencilState = DepthStencilState.DepthRead;

                effect.CurrentTechnique.Passes[1].Apply();
                graph.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, meshPart.VertexCount, 0, meshPart.TriangleCount);
            }

            return partsDrawn;

        }

        /// <summary>
        /// Same two-pass scheme as _DrawAlpha, using each part's player matrix times World.
        /// </summary>
        private int _DrawAlphaAnim(Matrix World)
        {
            int partsDrawn = 0;
            for (int i = 0; i < modelPartsAlphaAnim.Count; i++)
            {
                ModelPart meshPart = modelPartsAlphaAnim[i];
                Matrix Local = meshPart.animPlayer.GetBoneTransforms() * World;
                partsDrawn++;

                Effect effect = meshPart.Effect;
                meshPart.WorldParam.SetValue(Local);

                GraphicsDevice graph = effect.GraphicsDevice;
                graph.BlendState = BlendState.Opaque;
                graph.DepthStencilState = DepthStencilState.Default;

                graph.SetVertexBuffer(meshPart.VertexBuffer);
                graph.Indices = meshPart.IndexBuffer;

                effect.CurrentTechnique.Passes[0].Apply();
                graph.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, meshPart.VertexCount, 0, meshPart.TriangleCount);

                graph.BlendState = BlendState.NonPremultiplied;
                graph.DepthStencilState = DepthStencilState.DepthRead;

                effect.CurrentTechnique.Passes[1].Apply();
                graph.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, meshPart.VertexCount, 0, meshPart.TriangleCount);
            }
            return partsDrawn;
        }
        
        /// <summary>
        /// Instanced counterpart of DrawAlpha, relying on the buffer and count from SetInstances.
        /// </summary>
        public int DrawAlphaInstance(Matrix World)
        {
            int a = 0;
            a += _DrawAlphaInstance(World);
            a += _DrawAlphaAnimInstance(World);
            return a;
        }
        private int _DrawAlphaInstance(Matrix World)
        {
            int partsDrawn = 0;

            for (int i = 0; i < modelPartsAlpha.Count; i++)
            {
                ModelPart meshPart = modelPartsAlpha[i];
                partsDrawn++;

                Effect effect = meshPart.Effect;
                meshPart.WorldParam.SetValue(World);
                // The instanced technique is selected per part, so a later non-instanced alpha
                // draw runs whatever technique was last set.
                effect.CurrentTechnique = meshPart.InstancTech;

                GraphicsDevice graph = effect.GraphicsDevice;
                graph.BlendState = BlendState.Opaque;
                graph.DepthStencilState = DepthStencilState.Default;

                graph.SetVertexBuffers(
                                       new VertexBufferBinding(meshPart.VertexBuffer, 0, 0),
                                       new VertexBufferBinding(instanceVertexBuffer, 0, 1));
                graph.Indices = meshPart.IndexBuffer;


                effect.CurrentTechnique.Passes[0].Apply();
                // Both passes draw instancesCount copies, first with depth writes, then blended
                // with depth read only.
                graph.DrawInstancedPrimitives(PrimitiveType.TriangleList, 0, 0, meshPart.VertexCount, 0, meshPart.TriangleCount, instancesCount);

                graph.BlendState = BlendState.NonPremultiplied;
                graph.DepthStencilState = DepthStencilState.DepthRead;
               

                effect.CurrentTechnique.Passes[1].Apply();
                graph.DrawInstancedPrimitives(PrimitiveType.TriangleList, 0, 0, meshPart.VertexCount, 0, meshPart.TriangleCount, instancesCount);
            }

            return partsDrawn;
        }
        /// <summary>
        /// Animated alpha parts instanced; the pose comes from each part's own player.
        /// </summary>
        private int _DrawAlphaAnimInstance(Matrix World)
        {
            int partsDrawn = 0;
            for (int i = 0; i < modelPartsAlphaAnim.Count; i++)
            {
                ModelPart meshPart = modelPartsAlphaAnim[i];
                Matrix Local = meshPart.animPlayer.GetBoneTransforms() * World;
                partsDrawn++;

                Effect effect = meshPart.Effect;
                meshPart.WorldParam.SetValue(Local);
                effect.CurrentTechnique = meshPart.InstancTech;

                GraphicsDevice graph = effect.GraphicsDevice;
                graph.BlendState = BlendState.Opaque;
                graph.DepthStencilState = DepthStencilState.Default;

                graph.SetVertexBuffers(
                                       new VertexBufferBinding(meshPart.VertexBuffer, 0, 0),
                                       new VertexBufferBinding(instanceVertexBuffer, 0, 1));
                graph.Indices = meshPart.IndexBuffer;

                effect.CurrentTechnique.Passes[0].Apply();
                graph.DrawInstancedPrimitives(PrimitiveType.TriangleList, 0, 0, meshPart.VertexCount, 0, meshPart.TriangleCount, instancesCount);

                graph.BlendState = BlendState.NonPremultiplied;
                graph.DepthStencilState = DepthStencilState.DepthRead;
                effect.CurrentTechnique.Passes[1].Apply();
                graph.DrawInstancedPrimitives(PrimitiveType.TriangleList, 0, 0, meshPart.VertexCount, 0, meshPart.TriangleCount, instancesCount);
            }
            return partsDrawn;
        }

        /// <summary>
        /// Draws distortion parts, static then animated, with each effect's loaded technique.
        /// </summary>
        public int DrawDistorter(Matrix World)
        {
            int a = 0;
            a += _DrawDistorter(World);
            a += _DrawDistorterAnim(World);
            return a;

        }
        /// <summary>
        /// Distorters are drawn without culling, with only World set before the passes.
        /// </summary>
        private int _DrawDistorter(Matrix World)
        {
            int partsDrawn = 0;

            for (int i = 0; i < modelPartsDistorter.Count; i++)
            {
                ModelPart meshPart = modelPartsDistorter[i];
                partsDrawn++;

                Effect effect = meshPart.Effect;
                meshPart.WorldParam.SetValue(World);

                GraphicsDevice graph = effect.GraphicsDevice;
                graph.SetVertexBuffer(meshPart.VertexBuffer);
                graph.Indices = meshPart.IndexBuffer;


                // Runs every pass of the effect's current technique, which Initialize never
                // changed for these parts.
                for (int j = 0; j < effect.CurrentTechnique.Passes.Count; j++)
                {
                    effect.CurrentTechnique.Passes[j].Apply();
                    graph.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, meshPart.VertexCount, 0, meshPart.TriangleCount);
                }
            }

            return partsDrawn;
        }
        /// <summary>
        /// Animated distorters combine the player matrix with World the same way as the other
        /// animated lists.
        /// </summary>
        private int _DrawDistorterAnim(Matrix World)
        {
            int partsDrawn = 0;
            for (int i = 0; i < modelPartsDistorterAnim.Count; i++)
            {
                ModelPart meshPart = modelPartsDistorterAnim[i];
                Matrix Local = meshPart.animPlayer.GetBoneTransforms() * World;
                partsDrawn++;

                Effect effect = meshPart.Effect;
                meshPart.WorldParam.SetValue(Local);

                GraphicsDevice graph = effect.GraphicsDevice;
                graph.SetVertexBuffer(meshPart.VertexBuffer);
                graph.Indices = meshPart.IndexBuffer;

                for (int j = 0; j < effect.CurrentTechnique.Passes.Count; j++)
                {
                    effect.CurrentTechnique.Passes[j].Apply();
                    graph.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, meshPart.VertexCount, 0, meshPart.TriangleCount);
                }
            }
         
            return partsDrawn;
        }



        /// <summary>
        /// Non-instanced shadow draw: static, skin and animated shadow parts, with no culling and
        /// no shadow-map parameter.
        /// </summary>
        public int DrawShadow(Matrix World)
        {
            int a = 0;
            a += _DrawShadow(World);
            a += _DrawShadowSkin(World);
            a += _DrawShadowAnim(World);
            return a;
        }

        /// <summary>
        /// Each shadow part is drawn with its NoInstancTech and World.
        /// </summary>
        private int _DrawShadow(Matrix World)
        {
            int partsDrawn = 0;

            for (int i = 0; i < modelPartsShadow.Count; i++)
            {
                ModelPart meshPart = modelPartsShadow[i];

                partsDrawn++;
                Effect effect = meshPart.Effect;

                meshPart.WorldParam.SetValue(World);
                // For shadow-skin parts the equivalent line selects the "SkinnedNoInstancing"
                // technique cached in Initialize.
                effect.CurrentTechnique = meshPart.NoInstancTech;

                GraphicsDevice graph = effect.GraphicsDevice;
                graph.SetVertexBuffer(meshPart.VertexBuffer);
                graph.Indices = meshPart.IndexBuffer;

                for (int j = 0; j < effect.CurrentTechnique.Passes.Count; j++)
                {
                    effect.CurrentTechnique.Passes[j].Apply();
                    graph.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, meshPart.VertexCount, 0, meshPart.TriangleCount);
                }
            }

            return partsDrawn;
        }
        /// <summary>
        /// Animated shadow parts use the player matrix times World, matching the pose of the
        /// visible animated parts.
        /// </summary>
        private int _DrawShadowAnim(Matrix World)
        {
            int partsDrawn = 0;
            for (int i = 0; i < modelPartsShadowAnim.Count; i++)
            {
                ModelPart meshPart = modelPartsShadowAnim[i];
                Matrix Local = meshPart.animPlayer.GetBoneTransforms() * World;
                partsDrawn++;

                Effect effect = meshPart.Effect;
                meshPart.WorldParam.SetValue(Local);
                effect.CurrentTechnique = meshPart.NoInstancTech;

                GraphicsDevice graph = effect.GraphicsDevice;
                graph.SetVertexBuffer(meshPart.VertexBuffer);
                graph.Indices = meshPart.IndexBuffer;

                for (int j = 0; j < effect.CurrentTechnique.Passes.Count; j++)
                {
                    effect.CurrentTechnique.Passes[j].Apply();
                    graph.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, meshPart.VertexCount, 0, meshPart.TriangleCount);
                }
            }
            return partsDrawn;
        }
        /// <summary>
        /// Shadow skin parts take only World here; their animation index is kept current by Update.
        /// </summary>
        private int _DrawShadowSkin(Matrix World)
        {
            int partsDrawn = 0;

            if (modelPartsShadowSkin.Count > 0)
            {
                for (int i = 0; i < modelPartsShadowSkin.Count; i++)
                {
                    partsDrawn++;

                    ModelPart meshPart = modelPartsShadowSkin[i];
                    Effect effect = meshPart.Effect;

                    meshPart.WorldParam.SetValue(World);
                    effect.CurrentTechnique = meshPart.NoInstancTech;

                    GraphicsDevice graph = effect.GraphicsDevice;
                    graph.SetVertexBuffer(meshPart.VertexBuffer);
                    graph.Indices = meshPart.IndexBuffer;

                    for (int j = 0; j < effect.CurrentTechnique.Passes.Count; j++)
                    {
                        effect.CurrentTechnique.Passes[j].Apply();
                        graph.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, meshPart.VertexCount, 0, meshPart.TriangleCount);
                    }
                }
            }
            return partsDrawn;
        }

        /// <summary>
        /// Instanced shadow draw; like the other instanced paths it needs SetInstances first.
        /// </summary>
        public int DrawShadowInstance(Matrix World)
        {
            int a = 0;
            a += _DrawShadowInstance(World);
            a += _DrawShadowSkinInstance(World);
            a += _DrawShadowAnimInstance(World);
            return a;
        }

        /// <summary>
        /// Static shadow parts with InstancTech and both vertex streams bound.
        /// </summary>
        private int _DrawShadowInstance(Matrix World)
        {
            int partsDrawn = 0;

            for (int i = 0; i < modelPartsShadow.Count; i++)
            {
                ModelPart meshPart = modelPartsShadow[i];

                partsDrawn++;
                Effect effect = meshPart.Effect;

                meshPart.WorldParam.SetValue(World);
                effect.CurrentTechnique = meshPart.InstancTech;

                GraphicsDevice graph = effect.GraphicsDevice;
                graph.SetVertexBuffers(
                                       new VertexBufferBinding(meshPart.VertexBuffer, 0, 0),
                                       new VertexBufferBinding(instanceVertexBuffer, 0, 1));
                graph.Indices = meshPart.IndexBuffer;


                for (int j = 0; j < effect.CurrentTechnique.Passes.Count; j++)
                {
                    effect.CurrentTechnique.Passes[j].Apply();
                    graph.DrawInstancedPrimitives(PrimitiveType.TriangleList, 0, 0, meshPart.VertexCount, 0, meshPart.TriangleCount, instancesCount);
                }
            }

            return partsDrawn;
        }
        /// <summary>
        /// Animated shadow parts instanced, every instance sharing the part's current player pose.
        /// </summary>
        private int _DrawShadowAnimInstance(Matrix World)
        {
            int partsDrawn = 0;
            for (int i = 0; i < modelPartsShadowAnim.Count; i++)
            {
                ModelPart meshPart = modelPartsShadowAnim[i];
                Matrix Local = meshPart.animPlayer.GetBoneTransforms() * World;
                partsDrawn++;

                Effect effect = meshPart.Effect;
                meshPart.WorldParam.SetValue(Local);
                effect.CurrentTechnique = meshPart.InstancTech;

                GraphicsDevice graph = effect.GraphicsDevice;

                graph.SetVertexBuffers(
                                      new VertexBufferBinding(meshPart.VertexBuffer, 0, 0),
                                      new VertexBufferBinding(instanceVertexBuffer, 0, 1));

                graph.Indices = meshPart.IndexBuffer;

        for (int j = 0; j < effect.CurrentTechnique.Passes.Count; j++)
        {
            effect.CurrentTechnique.Passes[j].Apply();
          
            graph.DrawInstancedPrimitives(PrimitiveType.TriangleList, 0, 0, meshPart.VertexCount, 0, meshPart.TriangleCount, instancesCount);
           
        }
            }
            return partsDrawn;
        }
        /// <summary>
        /// Shadow-skin parts instanced through their "SkinnedHardwareInstancing" technique.
        /// </summary>
        private int _DrawShadowSkinInstance(Matrix World)
        {
            int partsDrawn = 0;

            if (modelPartsShadowSkin.Count > 0)
            {
                for (int i = 0; i < modelPartsShadowSkin.Count; i++)
                {
                    partsDrawn++;

                    ModelPart meshPart = modelPartsShadowSkin[i];
                    Effect effect = meshPart.Effect;

                    meshPart.WorldParam.SetValue(World);
                    effect.CurrentTechnique = meshPart.InstancTech;

                    GraphicsDevice graph = effect.GraphicsDevice;
                    graph.SetVertexBuffers(
                                       new VertexBufferBinding(meshPart.VertexBuffer, 0, 0),
                                       new VertexBufferBinding(instanceVertexBuffer, 0, 1));
                    graph.Indices = meshPart.IndexBuffer;


                    for (int j = 0; j < effect.CurrentTechnique.Passes.Count; j++)
                    {
                        effect.CurrentTechnique.Passes[j].Apply();
                        graph.DrawInstancedPrimitives(PrimitiveType.TriangleList, 0, 0, meshPart.VertexCount, 0, meshPart.TriangleCount, instancesCount);
                    }
                }
            }
            return partsDrawn;
        }
    }
}
