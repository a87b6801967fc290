/*
 * Writes every BELBEDORModel the game loads as a placeholder: one flat-coloured box per model
 * (items, weapons, mines, enemies, stars, the teleporter), a flat floor box over the arena for
 * each map, and for the four pods a skinned box with a 15-bone skeleton, the clips anim01 and
 * anim02 and the skin animation texture those bones are baked into.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content.Pipeline.Graphics;
using Microsoft.Xna.Framework.Content.Pipeline.Processors;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Graphics.PackedVector;

namespace ContentBuilder
{
    static class Models
    {
        /// <summary>Bones of the pod skeleton; Player.cs reads Bone[14] (the turret mount).</summary>
        public const int PodBoneCount = 15;
        /// <summary>Bone the weapon models hang from (Player.cs: mtx_weapon = ... * model.Bone[14] * World).</summary>
        public const int TurretBone = 14;
        /// <summary>Height of the pod box and of the turret mount above the pod's origin.</summary>
        public const float PodHeight = 8f;
        /// <summary>Keyframes per pod clip (at 0 and at the clip's end, see PodSkinning).</summary>
        public const int KeyframesPerClip = 2;
        /// <summary>Texels per bone in a row of the skin animation texture: the four rows of its matrix.</summary>
        public const int TexelsPerBone = 4;

        public static void Write(string dir)
        {
            // Pickups lying in the arena (ItemManager): 8-unit cubes floating 2 units above the floor.
            Box(dir, "game/models/bonus01/bonus", Cube(8f, 2f), new Vector4(0.20f, 0.90f, 0.30f, 1f));
            Box(dir, "game/models/bonus04/bonus", Cube(8f, 2f), new Vector4(0.70f, 0.30f, 0.90f, 1f));
            Box(dir, "game/models/stars/star_01", Cube(6f, 2f), new Vector4(1.00f, 0.95f, 0.40f, 1f));
            Box(dir, "game/models/stars/star_10", Cube(6f, 2f), new Vector4(0.85f, 0.85f, 0.90f, 1f));
            Box(dir, "game/models/stars/star_50", Cube(6f, 2f), new Vector4(1.00f, 0.60f, 0.05f, 1f));

            // Weapons: each weapon has its colour, the same for its pickup (ItemManager) and for the
            // barrel drawn on the pod (GameplayScreen, at Player.mtx_weapon). The barrel points
            // along -Z, the direction the turret faces once Player.cs has turned it.
            var gatling = new Vector4(1.00f, 0.55f, 0.15f, 1f);
            var laser = new Vector4(1.00f, 0.20f, 0.45f, 1f);
            var canon = new Vector4(0.35f, 0.55f, 0.80f, 1f);
            var flame = new Vector4(0.95f, 0.30f, 0.05f, 1f);
            var doubleCanon = new Vector4(0.45f, 0.35f, 1.00f, 1f);
            var lightning = new Vector4(0.55f, 0.95f, 1.00f, 1f);
            Box(dir, "game/models/weapon00/weapon01", Barrel(), new Vector4(0.60f, 0.60f, 0.60f, 1f));
            Box(dir, "game/models/weapon01/pouet", Barrel(), gatling);
            Box(dir, "game/models/weapon01/gatling_bonus", Cube(8f, 2f), gatling);
            Box(dir, "game/models/weapon02/pouet", Barrel(), laser);
            Box(dir, "game/models/weapon02/Laserbonus", Cube(8f, 2f), laser);
            Box(dir, "game/models/weapon03/pouet", Barrel(), canon);
            Box(dir, "game/models/weapon03/canonbonus", Cube(8f, 2f), canon);
            Box(dir, "game/models/weapon04/pouet", Barrel(), flame);
            Box(dir, "game/models/weapon04/lanceflammebonus", Cube(8f, 2f), flame);
            Box(dir, "game/models/weapon05/pouet", Barrel(), doubleCanon);
            Box(dir, "game/models/weapon05/canondoublebonus", Cube(8f, 2f), doubleCanon);
            Box(dir, "game/models/weapon06/w_lightning", Barrel(), lightning);
            Box(dir, "game/models/weapon06/w_lightning_bonus", Cube(8f, 2f), lightning);

            // Mines (drawn instanced by GameplayScreen): flat 6 x 3 x 6 boxes on the floor.
            Box(dir, "game/models/malus_mine/malus_mine", new BoundingBox(new Vector3(-3f, 0f, -3f), new Vector3(3f, 3f, 3f)), new Vector4(1.00f, 0.10f, 0.10f, 1f));
            Box(dir, "game/models/bonus_mine/bonus_mine", new BoundingBox(new Vector3(-3f, 0f, -3f), new Vector3(3f, 3f, 3f)), new Vector4(1.00f, 0.80f, 0.10f, 1f));

            // Enemies (Enemy.cs, by Type 0/1/2): 16 x 12 x 16 boxes.
            var enemyBox = new BoundingBox(new Vector3(-8f, 0f, -8f), new Vector3(8f, 12f, 8f));
            Box(dir, "game/models/enemy01/enemy01", enemyBox, new Vector4(0.75f, 0.05f, 0.10f, 1f));
            Box(dir, "game/models/enemy02/enemy02", enemyBox, new Vector4(0.80f, 0.10f, 0.65f, 1f));
            Box(dir, "game/models/enemy03/enemy03", enemyBox, new Vector4(0.55f, 0.35f, 0.10f, 1f));

            // Teleporter endpoint (TeleportersManager): a 24 x 2 x 24 pad.
            Box(dir, "game/models/teleport01/TELE", new BoundingBox(new Vector3(-12f, 0f, -12f), new Vector3(12f, 2f, 12f)), new Vector4(0.10f, 0.85f, 0.95f, 1f));

            // Maps (GameplayScreen: "game\\" + mapstr + "\\map01"): a floor whose top is at Y 0 over
            // the arena's extent, and a second part holding a box on each wall cell of the layout.
            var floor = new BoundingBox(new Vector3(Arenas.MinX, -2f, Arenas.MinZ), new Vector3(Arenas.MaxX, 0f, Arenas.MaxZ));
            var walls = Arenas.WallRects().ConvertAll(r => new BoundingBox(new Vector3(r.X, 0f, r.Y), new Vector3(r.Z, Arenas.WallTop, r.W)));
            for (int n = 1; n <= 6; n++)
            {
                var map = new BelbedorModelMirror();
                map.modelParts.Add(Part(new[] { floor }, false, Effects.ModelMgfx("opaque", new Vector4(0.32f, 0.33f, 0.38f, 1f))));
                map.modelParts.Add(Part(walls, false, Effects.ModelMgfx("opaque", new Vector4(0.55f, 0.50f, 0.42f, 1f))));
                Xnb.Write(dir, "game/map0" + n + "/map01", map);
            }

            // Pods (Player.cs, "game\\models\\pod0" + (i+1) + "\\pod"): skinned boxes, one colour per player.
            Pod(dir, "game/models/pod01/pod", new Vector4(0.20f, 0.45f, 1.00f, 1f));
            Pod(dir, "game/models/pod02/pod", new Vector4(1.00f, 0.30f, 0.25f, 1f));
            Pod(dir, "game/models/pod03/pod", new Vector4(0.30f, 0.85f, 0.30f, 1f));
            Pod(dir, "game/models/pod04/pod", new Vector4(1.00f, 0.85f, 0.20f, 1f));
        }

        /// <summary>A cube of the given edge whose bottom is lift units above the model's origin.</summary>
        static BoundingBox Cube(float edge, float lift)
        {
            float h = edge / 2f;
            return new BoundingBox(new Vector3(-h, lift, -h), new Vector3(h, lift + edge, h));
        }

        /// <summary>The weapon barrel on the turret mount: 3 x 3, 12 long, reaching 10 units forward (-Z).</summary>
        static BoundingBox Barrel()
        {
            return new BoundingBox(new Vector3(-1.5f, 0f, -10f), new Vector3(1.5f, 3f, 2f));
        }

        /// <summary>A model with one opaque part: the box in one flat colour.</summary>
        static void Box(string dir, string asset, BoundingBox box, Vector4 colour)
        {
            var model = new BelbedorModelMirror();
            model.modelParts.Add(Part(new[] { box }, false, Effects.ModelMgfx("opaque", colour)));
            Xnb.Write(dir, asset, model);
        }

        /// <summary>
        /// A pod: the box as one skinned part (opaque effect, which has the skinned parameters), the
        /// same box as a skinned shadow part, the skinning data and the skin animation texture.
        /// </summary>
        static void Pod(string dir, string asset, Vector4 colour)
        {
            var box = new BoundingBox(new Vector3(-7f, 0f, -7f), new Vector3(7f, PodHeight, 7f));
            var model = new BelbedorModelMirror();
            model.modelPartsSkin.Add(Part(new[] { box }, true, Effects.ModelMgfx("opaque", colour)));
            model.modelPartsShadowSkin.Add(Part(new[] { box }, true, Effects.ModelMgfx("shadow", colour)));
            model.skinData = PodSkinning();
            model.skintexture = SkinTexture(model.skinData);
            Xnb.Write(dir, asset, model);
        }

        /// <summary>
        /// The pod skeleton: bone 0 is the root, bones 1..14 hang from it; every bone rests at the
        /// root except bone 14, the turret mount on top of the pod. Both clips hold this rest pose
        /// (anim01 standing, anim02 moving), each with two keyframes: at 0 and at the clip's end.
        /// Texture rows:
        /// anim01 uses rows 0..1 (startindex 0), anim02 rows 2..3 (startindex 2).
        /// </summary>
        static SkinningDataMirror PodSkinning()
        {
            var skin = new SkinningDataMirror();
            var local = new Matrix[PodBoneCount];
            var absolute = new Matrix[PodBoneCount];
            for (int b = 0; b < PodBoneCount; b++)
            {
                int parent = b == 0 ? -1 : 0;
                local[b] = b == TurretBone ? Matrix.CreateTranslation(0f, PodHeight, 0f) : Matrix.Identity;
                absolute[b] = parent < 0 ? local[b] : local[b] * absolute[parent];
                skin.SkeletonHierarchy.Add(parent);
                skin.BindPose.Add(local[b]);
                skin.InverseBindPose.Add(Matrix.Invert(absolute[b]));
            }

            string[] clips = { "anim01", "anim02" };
            TimeSpan[] durations = { TimeSpan.FromSeconds(2.0), TimeSpan.FromSeconds(1.0) };
            for (int c = 0; c < clips.Length; c++)
            {
                var clip = new SkinAnimationMirror { Duration = durations[c], startindex = c * KeyframesPerClip };
                for (int b = 0; b < PodBoneCount; b++)
                {
                    var track = new List<KeyFrameMirror>();
                    for (int k = 0; k < KeyframesPerClip; k++)
                    {
                        local[b].Decompose(out Vector3 scale, out Quaternion rotation, out Vector3 position);
                        track.Add(new KeyFrameMirror
                        {
                            time = k == 0 ? TimeSpan.Zero : durations[c],
                            position = position,
                            scale = scale,
                            quaternion = rotation,
                            transform = local[b],
                            inversetransform = Matrix.Invert(absolute[b]),
                        });
                    }
                    clip.boneKeyframes.Add(track);
                }
                skin.Animation.Add(clips[c], clip);
            }
            return skin;
        }

        /// <summary>
        /// The skin animation texture (Vector4 texels): one row per keyframe over all clips, in
        /// order of each clip's startindex (the row the effect's "animation" index selects), and
        /// in each row TexelsPerBone texels per bone holding the four rows of that bone's skinning
        /// matrix (inverse bind pose times the bone's absolute transform at that keyframe). The
        /// code hands the effect BoneDelta = 1 / Width and RowDelta = 1 / Height.
        /// </summary>
        static Texture2DContent SkinTexture(SkinningDataMirror skin)
        {
            int rows = 0;
            foreach (SkinAnimationMirror clip in skin.Animation.Values)
                rows = Math.Max(rows, clip.startindex + clip.boneKeyframes[0].Count);
            int bones = skin.BindPose.Count;
            var bitmap = new PixelBitmapContent<Vector4>(bones * TexelsPerBone, rows);
            foreach (SkinAnimationMirror clip in skin.Animation.Values)
            {
                for (int k = 0; k < clip.boneKeyframes[0].Count; k++)
                {
                    var absolute = new Matrix[bones];
                    for (int b = 0; b < bones; b++)
                    {
                        int parent = skin.SkeletonHierarchy[b];
                        Matrix transform = clip.boneKeyframes[b][k].transform;
                        absolute[b] = parent < 0 ? transform : transform * absolute[parent];
                        Matrix m = skin.InverseBindPose[b] * absolute[b];
                        int y = clip.startindex + k;
                        bitmap.SetPixel(b * TexelsPerBone + 0, y, new Vector4(m.M11, m.M12, m.M13, m.M14));
                        bitmap.SetPixel(b * TexelsPerBone + 1, y, new Vector4(m.M21, m.M22, m.M23, m.M24));
                        bitmap.SetPixel(b * TexelsPerBone + 2, y, new Vector4(m.M31, m.M32, m.M33, m.M34));
                        bitmap.SetPixel(b * TexelsPerBone + 3, y, new Vector4(m.M41, m.M42, m.M43, m.M44));
                    }
                }
            }
            var texture = new Texture2DContent();
            texture.Mipmaps.Add(bitmap);
            return texture;
        }

        /// <summary>
        /// One part holding boxes: per box 24 vertices (4 per face, so each face has its own normal) and 12
        /// triangles, clockwise seen from outside (XNA's front faces). A vertex is a Vector4
        /// POSITION0 (w = 1; ModelPart.Initialize repacks it as HalfVector4) and a Vector3 NORMAL0;
        /// skinned vertices add BLENDINDICES0 (Byte4), all bound to bone 0.
        /// </summary>
        static ModelPartMirror Part(IList<BoundingBox> boxes, bool skinned, byte[] effect)
        {
            // Each face: outward normal n and two in-face axes u, v with u x v = n.
            Vector3[] faces =
            {
                Vector3.UnitX, Vector3.UnitY, Vector3.UnitZ,
                -Vector3.UnitX, Vector3.UnitZ, Vector3.UnitY,
                Vector3.UnitY, Vector3.UnitZ, Vector3.UnitX,
                -Vector3.UnitY, Vector3.UnitX, Vector3.UnitZ,
                Vector3.UnitZ, Vector3.UnitX, Vector3.UnitY,
                -Vector3.UnitZ, Vector3.UnitY, Vector3.UnitX,
            };
            var positions = new List<Vector4>();
            var normals = new List<Vector3>();
            var indices = new IndexCollection();
            BoundingBox box = boxes[0];
            foreach (BoundingBox part in boxes)
            {
                box = BoundingBox.CreateMerged(box, part);
                Vector3 c = (part.Min + part.Max) / 2f;
                Vector3 h = (part.Max - part.Min) / 2f;
                for (int f = 0; f < 6; f++)
                {
                    Vector3 n = faces[f * 3], u = faces[f * 3 + 1], v = faces[f * 3 + 2];
                    int first = positions.Count;
                    float[,] corners = { { -1, -1 }, { 1, -1 }, { 1, 1 }, { -1, 1 } };
                    for (int i = 0; i < 4; i++)
                    {
                        Vector3 p = c + (n + corners[i, 0] * u + corners[i, 1] * v) * h;
                        positions.Add(new Vector4(p, 1f));
                        normals.Add(n);
                    }
                    // The corners run counter-clockwise seen from outside; XNA culls those, so the
                    // triangles take them the other way round.
                    indices.Add(first); indices.Add(first + 3); indices.Add(first + 2);
                    indices.Add(first); indices.Add(first + 2); indices.Add(first + 1);
                }
            }

            var vertices = new VertexBufferContent();
            var declaration = vertices.VertexDeclaration;
            declaration.VertexElements.Add(new VertexElement(0, VertexElementFormat.Vector4, VertexElementUsage.Position, 0));
            declaration.VertexElements.Add(new VertexElement(16, VertexElementFormat.Vector3, VertexElementUsage.Normal, 0));
            int stride = 28;
            if (skinned)
            {
                declaration.VertexElements.Add(new VertexElement(28, VertexElementFormat.Byte4, VertexElementUsage.BlendIndices, 0));
                stride = 32;
            }
            declaration.VertexStride = stride;
            vertices.Write(0, stride, positions);
            vertices.Write(16, stride, normals);
            if (skinned)
                vertices.Write(28, stride, new Byte4[positions.Count]);

            return new ModelPartMirror
            {
                animData = null,
                TriangleCount = indices.Count / 3,
                IndexCount = indices.Count,
                VertexCount = positions.Count,
                VertexBuffer = vertices,
                IndexBuffer = indices,
                bb = box,
                bs = BoundingSphere.CreateFromBoundingBox(box),
                Effect = new CompiledEffectContent(effect),
            };
        }
    }
}
