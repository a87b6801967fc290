/*
 * Pipeline-side mirrors of the game's model types (BELBEDORModel, ModelPart, Lightning and the
 * animation data of AnimationTool.cs), written through the content pipeline's reflective writer so
 * that MonoGame's ReflectiveReader rebuilds the runtime classes. Each mirror has the runtime
 * class's serialized members with the same names, types and order (the runtime's
 * [ContentSerializerIgnore] members and private members without [ContentSerializer] are left
 * out). Two small writers name the runtime readers the reflective writer cannot name by itself:
 * fields declared as IDictionary<string, X> of a mirror type, and List<List<KeyFrame>>.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Content.Pipeline;
using Microsoft.Xna.Framework.Content.Pipeline.Graphics;
using Microsoft.Xna.Framework.Content.Pipeline.Processors;
using Microsoft.Xna.Framework.Content.Pipeline.Serialization.Compiler;

// The lightning and non-skinned animation mirrors are never filled (no placeholder has bolts or
// animated parts); they exist so that every model file names the runtime readers of those types.
#pragma warning disable CS0649

namespace ContentBuilder
{
    /// <summary>CYLATO.BELBEDORModel: the part lists by kind, the lightning bolts, and for skinned
    /// models the skin animation texture and the skinning data. (Its public Bone property has no
    /// setter and no reader that fills an existing array, so neither side serializes it.)</summary>
    [ContentSerializerRuntimeType("CYLATO.BELBEDORModel, CYLATO")]
    class BelbedorModelMirror
    {
        [ContentSerializer] public List<ModelPartMirror> modelParts = new List<ModelPartMirror>();
        [ContentSerializer] public List<ModelPartMirror> modelPartsAnim = new List<ModelPartMirror>();
        [ContentSerializer] public List<ModelPartMirror> modelPartsSkin = new List<ModelPartMirror>();
        [ContentSerializer] public List<ModelPartMirror> modelPartsAlpha = new List<ModelPartMirror>();
        [ContentSerializer] public List<ModelPartMirror> modelPartsAlphaAnim = new List<ModelPartMirror>();
        [ContentSerializer] public List<ModelPartMirror> modelPartsAlphaSkin = new List<ModelPartMirror>();
        [ContentSerializer] public List<ModelPartMirror> modelPartsShadow = new List<ModelPartMirror>();
        [ContentSerializer] public List<ModelPartMirror> modelPartsShadowAnim = new List<ModelPartMirror>();
        [ContentSerializer] public List<ModelPartMirror> modelPartsShadowSkin = new List<ModelPartMirror>();
        [ContentSerializer] public List<ModelPartMirror> modelPartsDistorter = new List<ModelPartMirror>();
        [ContentSerializer] public List<ModelPartMirror> modelPartsDistorterAnim = new List<ModelPartMirror>();
        [ContentSerializer] public List<LightningMirror> listLightning = new List<LightningMirror>();
        /// <summary>Skin animation texture (runtime Texture2D), null for unskinned models.</summary>
        [ContentSerializer] public Texture2DContent skintexture;
        /// <summary>Skinning data (runtime SkinningData), null for unskinned models.</summary>
        [ContentSerializer] public SkinningDataMirror skinData;
    }

    /// <summary>CYLATO.ModelPart: one mesh part with its buffers, bounds and (shared) effect.</summary>
    [ContentSerializerRuntimeType("CYLATO.ModelPart, CYLATO")]
    class ModelPartMirror
    {
        [ContentSerializer] public AnimatedDataMirror animData;
        [ContentSerializer] public int TriangleCount;
        [ContentSerializer] public int IndexCount;
        [ContentSerializer] public int VertexCount;
        [ContentSerializer] public VertexBufferContent VertexBuffer;
        [ContentSerializer] public IndexCollection IndexBuffer;
        [ContentSerializer] public BoundingBox bb;
        [ContentSerializer] public BoundingSphere bs;
        [ContentSerializer(SharedResource = true)] public CompiledEffectContent Effect;
    }

    /// <summary>CYLATO.Lightning (current and active are ignored by the runtime).</summary>
    [ContentSerializerRuntimeType("CYLATO.Lightning, CYLATO")]
    class LightningMirror
    {
        public TimeSpan start;
        public TimeSpan duration;
        public float step;
        public float rand;
        public float size;
        public int tex_id;
        public Vector3 pstart;
        public Vector3 pend;
        [ContentSerializer] public LightningAnimatedDataMirror animData;
    }

    /// <summary>CYLATO.lightningKeyframe.</summary>
    [ContentSerializerRuntimeType("CYLATO.lightningKeyframe, CYLATO")]
    class LightningKeyframeMirror
    {
        public TimeSpan time;
        public Vector3 pos1;
        public Vector3 pos2;
    }

    /// <summary>CYLATO.lightningAnimation.</summary>
    [ContentSerializerRuntimeType("CYLATO.lightningAnimation, CYLATO")]
    class LightningAnimationMirror
    {
        public TimeSpan Duration;
        public List<LightningKeyframeMirror> Keyframes = new List<LightningKeyframeMirror>();
    }

    /// <summary>CYLATO.lightningAnimatedData.</summary>
    [ContentSerializerRuntimeType("CYLATO.lightningAnimatedData, CYLATO")]
    class LightningAnimatedDataMirror
    {
        public IDictionary<string, LightningAnimationMirror> Animation = new Dictionary<string, LightningAnimationMirror>();
        public Vector3 p1;
        public Vector3 p2;
    }

    /// <summary>CYLATO.KeyFrame: one bone's pose at one time.</summary>
    [ContentSerializerRuntimeType("CYLATO.KeyFrame, CYLATO")]
    class KeyFrameMirror
    {
        public TimeSpan time;
        public Vector3 position;
        public Vector3 scale;
        public Quaternion quaternion;
        /// <summary>Transform relative to the parent bone (what the players hand out).</summary>
        public Matrix transform;
        /// <summary>Inverse of the bone's absolute (model-space) transform.</summary>
        public Matrix inversetransform;
    }

    /// <summary>CYLATO.Animation: a clip of a non-skinned part.</summary>
    [ContentSerializerRuntimeType("CYLATO.Animation, CYLATO")]
    class AnimationMirror
    {
        public TimeSpan Duration;
        public List<KeyFrameMirror> boneKeyframes = new List<KeyFrameMirror>();
    }

    /// <summary>CYLATO.AnimatedData: clips and bind pose of a non-skinned part.</summary>
    [ContentSerializerRuntimeType("CYLATO.AnimatedData, CYLATO")]
    class AnimatedDataMirror
    {
        public IDictionary<string, AnimationMirror> Animation = new Dictionary<string, AnimationMirror>();
        public Matrix BindPose;
        public Matrix InverseBindPose;
    }

    /// <summary>CYLATO.SkinAnimation: a skinned clip; boneKeyframes[bone][keyframe]; startindex is the
    /// skin animation texture row of its first keyframe.</summary>
    [ContentSerializerRuntimeType("CYLATO.SkinAnimation, CYLATO")]
    class SkinAnimationMirror
    {
        public TimeSpan Duration;
        public List<List<KeyFrameMirror>> boneKeyframes = new List<List<KeyFrameMirror>>();
        public int startindex;
    }

    /// <summary>CYLATO.SkinningData: clips by name, bind pose, inverse bind pose, bone parents.</summary>
    [ContentSerializerRuntimeType("CYLATO.SkinningData, CYLATO")]
    class SkinningDataMirror
    {
        public IDictionary<string, SkinAnimationMirror> Animation = new Dictionary<string, SkinAnimationMirror>();
        public IList<Matrix> BindPose = new List<Matrix>();
        public IList<Matrix> InverseBindPose = new List<Matrix>();
        public IList<int> SkeletonHierarchy = new List<int>();
    }

    /// <summary>
    /// Names the reader for a field declared as IDictionary&lt;TKey, TValue&gt;. MonoGame's
    /// ReflectiveReader looks a member's reader up by the member's declared type, so the file must
    /// list a reader whose target is the interface itself (a ReflectiveReader of the interface,
    /// which reads nothing); the value is then written and read through the Dictionary's own
    /// reader, as for any reference-typed member. The reflective writer would name the interface
    /// with the mirror type instead of the runtime type, hence this writer.
    /// </summary>
    [ContentTypeWriter]
    class InterfaceDictionaryWriter<TKey, TValue> : ContentTypeWriter<IDictionary<TKey, TValue>>
    {
        ContentCompiler compiler;

        protected override void Initialize(ContentCompiler compiler)
        {
            this.compiler = compiler;
        }

        public override string GetRuntimeType(TargetPlatform targetPlatform)
        {
            return "System.Collections.Generic.IDictionary`2[[" + compiler.GetTypeWriter(typeof(TKey)).GetRuntimeType(targetPlatform)
                + "],[" + compiler.GetTypeWriter(typeof(TValue)).GetRuntimeType(targetPlatform) + "]], "
                + typeof(IDictionary<,>).Assembly.GetName().Name;
        }

        public override string GetRuntimeReader(TargetPlatform targetPlatform)
        {
            return "Microsoft.Xna.Framework.Content.ReflectiveReader`1[[" + GetRuntimeType(targetPlatform) + "]]";
        }

        protected override void Write(ContentWriter output, IDictionary<TKey, TValue> value)
        {
            // A member of this declared type is written as the object it holds (the Dictionary).
            throw new InvalidOperationException("IDictionary values are written through their own type's writer.");
        }
    }

    /// <summary>
    /// List&lt;List&lt;KeyFrame&gt;&gt; (SkinAnimation.boneKeyframes): written as MonoGame's ListWriter
    /// writes a list, under a reader name that uses the runtime KeyFrame type for the inner list.
    /// </summary>
    [ContentTypeWriter]
    class KeyFrameTracksWriter : ContentTypeWriter<List<List<KeyFrameMirror>>>
    {
        ContentCompiler compiler;

        public override bool CanDeserializeIntoExistingObject => true;

        protected override void Initialize(ContentCompiler compiler)
        {
            this.compiler = compiler;
        }

        string InnerRuntimeType(TargetPlatform targetPlatform)
        {
            return "System.Collections.Generic.List`1[[" + compiler.GetTypeWriter(typeof(KeyFrameMirror)).GetRuntimeType(targetPlatform)
                + "]], " + typeof(List<>).Assembly.GetName().Name;
        }

        public override string GetRuntimeType(TargetPlatform targetPlatform)
        {
            return "System.Collections.Generic.List`1[[" + InnerRuntimeType(targetPlatform) + "]], " + typeof(List<>).Assembly.GetName().Name;
        }

        public override string GetRuntimeReader(TargetPlatform targetPlatform)
        {
            return "Microsoft.Xna.Framework.Content.ListReader`1[[" + InnerRuntimeType(targetPlatform) + "]]";
        }

        protected override void Write(ContentWriter output, List<List<KeyFrameMirror>> value)
        {
            output.Write(value.Count);
            foreach (List<KeyFrameMirror> track in value)
                output.WriteObject(track);
        }
    }
}
