/*
 * Effects: the game's placeholder shaders, written as MGFX with Mgfx.cs. Write(dir) writes the
 * standalone effects under "effects/"; ModelMgfx(kind, colour) gives the bytes of the effects that
 * Models.cs embeds in model parts. Every parameter, technique and pass the game's code touches exists
 * with the class, type and shape the code's SetValue calls need; the shaders are as plain as possible
 * (flat colours, pass-through pictures, billboard particles that fade).
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content.Pipeline.Processors;
using Microsoft.Xna.Framework.Graphics;
using P = ContentBuilder.MgfxParam;

namespace ContentBuilder
{
    /// <summary>
    /// Builds every effect from MgfxEffect descriptions. The standalone effects go through Write
    /// and Save to asset files, while ModelMgfx returns the bytes to its caller.
    /// </summary>
    static class Effects
    {
        /// <summary>
        /// Shorthand for the MgfxAttribute constructor: it binds a GLSL attribute name to a vertex
        /// element usage and index, so A("vs_v1", TextureCoordinate, 0) reads TEXCOORD0.
        /// </summary>
        static MgfxAttribute A(string name, VertexElementUsage usage, int index)
        {
            return new MgfxAttribute(name, usage, index);
        }

        /// <summary>
        /// Returns its params array unchanged so call sites can list uniform names inline; the
        /// order given is the order the constant buffer lays them out in.
        /// </summary>
        static string[] U(params string[] names)
        {
            return names;
        }

        // What SpriteBatch's own vertex shader hands a pixel-only effect.
        const string SpriteVaryings = "varying vec4 vFrontColor;\nvarying vec4 vTexCoord0;";

        /// <summary>
        /// Each line builds a fresh MgfxEffect. MgfxEffect's static vertex shader counter keeps
        /// running across all of them, so no two vertex shader texts of the run are alike.
        /// </summary>
        public static void Write(string dir)
        {
            Save(dir, "BelbedorGlow", BelbedorGlow());
            Save(dir, "BelbedorFlash", Flash(false));
            // Flash(true) differs from Flash(false) only in its extra skinning parameters; the
            // shader bodies are identical.
            Save(dir, "BelbedorSkinnedFlash", Flash(true));
            Save(dir, "ParticleEffect3", ParticleEffect3());
            Save(dir, "ParticleEffect2", ParticleEffect2());
            Save(dir, "ParticleEffect", ParticleEffect());
            Save(dir, "distort", Distort());
            Save(dir, "ClearGBuffer", ClearGBuffer());
            Save(dir, "GlowCombine", GlowCombine());
            Save(dir, "GaussianBlur", GaussianBlur());
        }

        static void Save(string dir, string name, MgfxEffect fx)
        {
            // ToBytes serialises and hashes the effect, and the asset name gets the "effects/"
            // prefix, so Save(dir, "distort", ...) writes effects/distort under dir.
            Xnb.Write(dir, "effects/" + name, new CompiledEffectContent(fx.ToBytes()));
        }

        /// <summary>Lightning and laser quads: Vector4 POSITION0 (w = alpha), Vector2 TEXCOORD0; textured, faded by alpha.</summary>
        static MgfxEffect BelbedorGlow()
        {
            // Only World and ViewProj are named as vertex uniforms, so they fill vs_uniforms_vec4
            // registers 0-3 and 4-7, which is 128 bytes; Texture reaches the shader only through
            // sampler ps_s0.
            MgfxEffect fx = new MgfxEffect().Param(P.Matrix("World"), P.Matrix("ViewProj"), P.Texture2D("Texture"));
            // The position's w carries the quad's alpha, so the shader rebuilds the position with
            // w = 1 and moves w into the colour; vs_v0 = (x, y, z, 0.4) gives alpha 0.4.
            int vs = fx.VertexShader(U("World", "ViewProj"),
                new[] { A("vs_v0", VertexElementUsage.Position, 0), A("vs_v1", VertexElementUsage.TextureCoordinate, 0) },
                "varying vec4 vColor;\nvarying vec2 vTex;",
                "gl_Position = vec4(vs_v0.xyz, 1.0) * World * ViewProj;\n" +
                "vColor = vec4(1.0, 1.0, 1.0, vs_v0.w);\n" +
                "vTex = vs_v1.xy;");
            // The same textured colour goes to gl_FragData[1], so the quad shows in both render
            // targets.
            int ps = fx.PixelShader(null, new[] { new MgfxSampler("ps_s0", 0, "Texture") },
                "varying vec4 vColor;\nvarying vec2 vTex;",
                "vec4 c = texture2D(ps_s0, vTex) * vColor;\n" +
                "gl_FragData[0] = c;\n" +
                "gl_FragData[1] = c;");
            return fx.Tech("Glow", (vs, ps));
        }

        /// <summary>Hit flash drawn over a model (BELBEDORModel.Draw2): flat white, technique NoInstancing.</summary>
        static MgfxEffect Flash(bool skinned)
        {
            MgfxEffect fx = new MgfxEffect().Param(P.Matrix("World"), P.Matrix("ViewProj"));
            // These parameters only join the effect's parameter list. No shader names them, so
            // they take no constant registers and leave the flat white output unchanged.
            if (skinned)
                fx.Param(P.Float("animation"), P.Texture2D("AnimationTexture"), P.Float("BoneDelta"), P.Float("RowDelta"));
            int vs = fx.VertexShader(U("World", "ViewProj"),
                new[] { A("vs_v0", VertexElementUsage.Position, 0) }, "",
                "gl_Position = vec4(vs_v0.xyz, 1.0) * World * ViewProj;");
            int ps = fx.PixelShader(null, null, "",
                "gl_FragData[0] = vec4(1.0, 1.0, 1.0, 1.0);\n" +
                "gl_FragData[1] = vec4(1.0, 1.0, 1.0, 1.0);");
            // Both variants use the technique name NoInstancing, so the same name selects it on
            // either effect.
            return fx.Tech("NoInstancing", (vs, ps));
        }

        /// <summary>
        /// Flame billboards: Short2 POSITION0 corner, Vector4 POSITION1 world position, Vector2 TEXCOORD0
        /// (size, volume slice); the texture is a Texture3D sampled at (corner uv, slice).
        /// </summary>
        static MgfxEffect ParticleEffect3()
        {
            // ViewportScale is a 2-vector, so its define reads .xy of a single register. Because
            // ViewProj is named first, ViewportScale lands in register 4.
            MgfxEffect fx = new MgfxEffect().Param(P.Matrix("World"), P.Matrix("ViewProj"), P.Vector("ViewportScale", 2), P.Texture3D("Texture"));
            // The corner offset is added in clip space before the perspective divide, so the
            // on-screen size is vs_v2.x * ViewportScale divided by w and shrinks with distance. A
            // corner of (-1, 1) becomes texture coordinate (0, 1).
            int vs = fx.VertexShader(U("ViewProj", "ViewportScale"),
                new[] { A("vs_v0", VertexElementUsage.Position, 0), A("vs_v1", VertexElementUsage.Position, 1), A("vs_v2", VertexElementUsage.TextureCoordinate, 0) },
                "varying vec3 vTex;",
                "vec4 p = vec4(vs_v1.xyz, 1.0) * ViewProj;\n" +
                "p.xy += vs_v0.xy * vs_v2.x * ViewportScale;\n" +
                "gl_Position = p;\n" +
                "vTex = vec3((vs_v0.xy + 1.0) * 0.5, vs_v2.y);");
            // The true flag declares a sampler3D. PixelShader throws unless "Texture" is a
            // Texture3D parameter, which is why the parameter is made with P.Texture3D.
            int ps = fx.PixelShader(null, new[] { new MgfxSampler("ps_s0", 0, "Texture", true) },
                "varying vec3 vTex;",
                "vec4 c = texture3D(ps_s0, vTex);\n" +
                "gl_FragData[0] = c;\n" +
                "gl_FragData[1] = c;");
            return fx.Tech("Particles", (vs, ps));
        }

        /// <summary>
        /// Teleporter sparks: Short2 POSITION0 corner, Vector4 POSITION1 (xyz position in the teleporter's
        /// space, w = alpha); billboards of "Size" that fade by alpha.
        /// </summary>
        static MgfxEffect ParticleEffect2()
        {
            // Size defaults to 10, and that value is written as the parameter's default, so
            // billboards have a size before the code sets one.
            MgfxEffect fx = new MgfxEffect().Param(P.Matrix("World"), P.Matrix("ViewProj"), P.Vector("ViewportScale", 2), P.Float("Size", 10f), P.Texture2D("Texture"));
            // Unlike ParticleEffect3, the position is multiplied by World first, so sparks follow
            // the teleporter's transform. The clamp keeps alpha within 0..1 whatever w holds.
            int vs = fx.VertexShader(U("World", "ViewProj", "ViewportScale", "Size"),
                new[] { A("vs_v0", VertexElementUsage.Position, 0), A("vs_v1", VertexElementUsage.Position, 1) },
                "varying vec4 vColor;\nvarying vec2 vTex;",
                "vec4 p = vec4(vs_v1.xyz, 1.0) * World * ViewProj;\n" +
                "p.xy += vs_v0.xy * Size * ViewportScale;\n" +
                "gl_Position = p;\n" +
                "vColor = vec4(1.0, 1.0, 1.0, clamp(vs_v1.w, 0.0, 1.0));\n" +
                "vTex = (vs_v0.xy + 1.0) * 0.5;");
            int ps = fx.PixelShader(null, new[] { new MgfxSampler("ps_s0", 0, "Texture") },
                "varying vec4 vColor;\nvarying vec2 vTex;",
                "vec4 c = texture2D(ps_s0, vTex) * vColor;\n" +
                "gl_FragData[0] = c;\n" +
                "gl_FragData[1] = c;");
            return fx.Tech("Particles", (vs, ps));
        }

        /// <summary>
        /// The ParticleSystem's effect. Vertex: Short2 Corner POSITION0, Vector3 Position POSITION1,
        /// Vector3 Velocity NORMAL0, Color Random COLOR0, float Time TEXCOORD0. "Particles" writes the
        /// colour to the colour target only, "GlowParticles" to both targets.
        /// </summary>
        static MgfxEffect ParticleEffect()
        {
            // Of the fourteen parameters, all but Texture are named by the vertex shader. MinColor
            // and MaxColor default to opaque white, and Duration and EndVelocity default to 1, so
            // an unset effect draws white particles moving at constant speed for one time unit.
            MgfxEffect fx = new MgfxEffect().Param(
                P.Matrix("ViewProj"), P.Matrix("Projection"), P.Vector("ViewportScale", 2),
                P.Float("CurrentTime"), P.Float("Duration", 1f), P.Float("DurationRandomness"),
                P.Vector("Gravity", 3), P.Float("EndVelocity", 1f),
                P.Vector("MinColor", 1f, 1f, 1f, 1f), P.Vector("MaxColor", 1f, 1f, 1f, 1f),
                P.Vector("RotateSpeed", 2), P.Vector("StartSize", 2), P.Vector("EndSize", 2),
                P.Texture2D("Texture"));
            // Age is clamped at 0 and life is floored at 0.0001, so n never divides by zero.
            // Travel integrates a speed that goes linearly from 1 to EndVelocity: with EndVelocity
            // 0, a particle at n = 1 has covered half of life. The alpha factor n(1-n)^2 * 6.7 is
            // 0 at birth and death and peaks at n = 1/3, where 4/27 * 6.7 ≈ 0.99.
            int vs = fx.VertexShader(
                U("ViewProj", "Projection", "ViewportScale", "CurrentTime", "Duration", "DurationRandomness",
                  "Gravity", "EndVelocity", "MinColor", "MaxColor", "RotateSpeed", "StartSize", "EndSize"),
                new[]
                {
                    A("vs_v0", VertexElementUsage.Position, 0), A("vs_v1", VertexElementUsage.Position, 1),
                    A("vs_v2", VertexElementUsage.Normal, 0), A("vs_v3", VertexElementUsage.Color, 0),
                    A("vs_v4", VertexElementUsage.TextureCoordinate, 0)
                },
                "varying vec4 vColor;\nvarying vec2 vTex;",
                "vec4 rnd = vs_v3;\n" +
                "float age = max(CurrentTime - vs_v4.x, 0.0);\n" +
                "float life = max(Duration * (1.0 + rnd.x * DurationRandomness), 0.0001);\n" +
                "float n = clamp(age / life, 0.0, 1.0);\n" +
                // distance covered: velocity eased linearly from 1x to EndVelocity x over the life
                "float travel = (n + (EndVelocity - 1.0) * n * n * 0.5) * life;\n" +
                "vec3 pos = vs_v1.xyz + vs_v2.xyz * travel + Gravity * age * n * 0.5;\n" +
                "vec4 p = vec4(pos, 1.0) * ViewProj;\n" +
                "float size = mix(mix(StartSize.x, StartSize.y, rnd.y), mix(EndSize.x, EndSize.y, rnd.w), n) * Projection[1][1];\n" +
                "float a = mix(RotateSpeed.x, RotateSpeed.y, rnd.w) * age;\n" +
                "float ca = cos(a);\n" +
                "float sa = sin(a);\n" +
                "vec2 corner = vec2(vs_v0.x * ca - vs_v0.y * sa, vs_v0.x * sa + vs_v0.y * ca);\n" +
                "p.xy += corner * size * ViewportScale;\n" +
                "gl_Position = p;\n" +
                "vec4 c = mix(MinColor, MaxColor, rnd.z);\n" +
                "c.a *= n * (1.0 - n) * (1.0 - n) * 6.7;\n" +
                "vColor = c;\n" +
                "vTex = (vs_v0.xy + 1.0) * 0.5;");
            // Both pixel shaders share these declarations and the single sampler, and the same
            // vertex shader index serves both techniques.
            string decls = "varying vec4 vColor;\nvarying vec2 vTex;";
            MgfxSampler[] tex = { new MgfxSampler("ps_s0", 0, "Texture") };
            // This variant writes zero to the second target, so its particles leave nothing there.
            int ps = fx.PixelShader(null, tex, decls,
                "gl_FragData[0] = texture2D(ps_s0, vTex) * vColor;\n" +
                "gl_FragData[1] = vec4(0.0);");
            int psGlow = fx.PixelShader(null, tex, decls,
                "vec4 c = texture2D(ps_s0, vTex) * vColor;\n" +
                "gl_FragData[0] = c;\n" +
                "gl_FragData[1] = c;");
            // Each technique has one pass, P0, and they differ only in the pixel shader.
            return fx.Tech("Particles", (vs, ps)).Tech("GlowParticles", (vs, psGlow));
        }

        /// <summary>
        /// SpriteBatch effect: the picture in slot 0, shifted a little by the distortion buffer the code
        /// puts in device.Textures[1] (cleared to 0.5, 0.5, 1: red/green 0.5 is no shift; blue scales it).
        /// </summary>
        static MgfxEffect Distort()
        {
            // Texture is the effect's only parameter, and the shader reaches it only through
            // sampler ps_s0.
            MgfxEffect fx = new MgfxEffect().Param(P.Texture2D("Texture"));
            // Fixed("ps_s1", 1) keeps slot 1 out of the sampler table, so the pass reads
            // device.Textures[1] as the code left it. For example, d = (1, 0.5, 1) shifts u by
            // 0.025, and any blue of 0 gives no shift at all.
            int ps = fx.PixelShader(null, new[] { new MgfxSampler("ps_s0", 0, "Texture"), MgfxSampler.Fixed("ps_s1", 1) },
                SpriteVaryings,
                "vec4 d = texture2D(ps_s1, vTexCoord0.xy);\n" +
                "vec2 shift = (d.rg - 0.5) * 0.05 * d.b;\n" +
                "gl_FragColor = texture2D(ps_s0, vTexCoord0.xy + shift) * vFrontColor;");
            // Vertex index -1 gives the pass no vertex shader of its own, so this pixel shader
            // runs behind SpriteBatch's vertex shader, whose outputs SpriteVaryings declares.
            return fx.Tech("Distort", (-1, ps));
        }

        /// <summary>Full-screen quad in clip space; writes 0 to both G-buffer targets.</summary>
        static MgfxEffect ClearGBuffer()
        {
            MgfxEffect fx = new MgfxEffect();
            // There are no uniforms: the quad's xy are used directly as clip coordinates. The
            // posFixup lines that VertexShader appends still run.
            int vs = fx.VertexShader(null, new[] { A("vs_v0", VertexElementUsage.Position, 0) }, "",
                "gl_Position = vec4(vs_v0.xy, 0.0, 1.0);");
            int ps = fx.PixelShader(null, null, "",
                "gl_FragData[0] = vec4(0.0);\n" +
                "gl_FragData[1] = vec4(0.0);");
            return fx.Tech("Clear", (vs, ps));
        }

        /// <summary>SpriteBatch effect: the blurred glow (slot 0) added to the colour target the code puts in device.Textures[1].</summary>
        static MgfxEffect GlowCombine()
        {
            MgfxEffect fx = new MgfxEffect().Param(P.Texture2D("Texture"));
            // This uses the same fixed-slot scheme as Distort: slot 0 holds the glow and
            // device.Textures[1] the colour target. Alpha is forced to 1 whatever the inputs hold.
            int ps = fx.PixelShader(null, new[] { new MgfxSampler("ps_s0", 0, "Texture"), MgfxSampler.Fixed("ps_s1", 1) },
                SpriteVaryings,
                "vec4 glow = texture2D(ps_s0, vTexCoord0.xy);\n" +
                "vec4 colour = texture2D(ps_s1, vTexCoord0.xy);\n" +
                "gl_FragColor = vec4(colour.rgb + glow.rgb, 1.0);");
            return fx.Tech("GlowCombine", (-1, ps));
        }

        /// <summary>
        /// One constant sets both array lengths and the GLSL loop bound, so all three stay equal.
        /// </summary>
        public const int BlurSamples = 15;

        /// <summary>SpriteBatch effect: weighted sum of 15 samples at SampleOffsets.</summary>
        static MgfxEffect GaussianBlur()
        {
            // Each element takes one register. SampleWeights fills ps_uniforms_vec4[0..14] and
            // SampleOffsets fills [15..29], 480 bytes in all. SampleOffsets(i) expands to
            // ps_uniforms_vec4[15 + int(i)].xy.
            MgfxEffect fx = new MgfxEffect().Param(
                P.Array("SampleWeights", P.Float(""), BlurSamples),
                P.Array("SampleOffsets", P.Vector("", 2), BlurSamples),
                P.Texture2D("Texture"));
            // The weights are applied as given, so overall brightness is kept only when they add
            // up to 1.
            int ps = fx.PixelShader(U("SampleWeights", "SampleOffsets"), new[] { new MgfxSampler("ps_s0", 0, "Texture") },
                SpriteVaryings,
                "vec4 c = vec4(0.0);\n" +
                "for (int i = 0; i < " + BlurSamples + "; i++)\n" +
                "    c += texture2D(ps_s0, vTexCoord0.xy + SampleOffsets(i)) * SampleWeights(i);\n" +
                "gl_FragColor = c;");
            return fx.Tech("GaussianBlur", (-1, ps));
        }

        // ------------------------------------------------------------------------------------------
        // Model effects
        // ------------------------------------------------------------------------------------------

        static readonly MgfxAttribute[] ModelAttributes =
        {
            A("vs_v0", VertexElementUsage.Position, 0), A("vs_v1", VertexElementUsage.Normal, 0)
        };

        /// <summary>
        /// BLENDWEIGHT0..3 carry the instance matrix; only the HardwareInstancing techniques use
        /// this attribute list.
        /// </summary>
        static readonly MgfxAttribute[] InstancedAttributes =
        {
            A("vs_v0", VertexElementUsage.Position, 0), A("vs_v1", VertexElementUsage.Normal, 0),
            A("vs_v2", VertexElementUsage.BlendWeight, 0), A("vs_v3", VertexElementUsage.BlendWeight, 1),
            A("vs_v4", VertexElementUsage.BlendWeight, 2), A("vs_v5", VertexElementUsage.BlendWeight, 3)
        };

        // Model-space position to world space: World alone, or the instance's matrix (BLENDWEIGHT0..3,
        // its rows, from vertex stream 1) and then World.
        const string PlainWorld = "vec4 wp = vec4(vs_v0.xyz, 1.0) * World;\nvec3 wn = (vec4(vs_v1.xyz, 0.0) * World).xyz;\n";
        /// <summary>
        /// mat4(a, b, c, d) takes its arguments as columns, so with the instance rows in those
        /// places, inst * v equals the row vector v times the instance matrix, XNA's order. Normals
        /// use w = 0, which drops the translation.
        /// </summary>
        const string InstancedWorld =
            "mat4 inst = mat4(vs_v2, vs_v3, vs_v4, vs_v5);\n" +
            "vec4 wp = (inst * vec4(vs_v0.xyz, 1.0)) * World;\n" +
            "vec3 wn = (vec4((inst * vec4(vs_v1.xyz, 0.0)).xyz, 0.0) * World).xyz;\n";

        /// <summary>
        /// MGFX bytes of a model part's effect (for new CompiledEffectContent(bytes)). colour is the
        /// default of the float4 parameter "DiffuseColor", the part's flat colour. kind:
        /// "opaque" (listEffects), "alpha" (listAlphaEffects, two passes per technique),
        /// "shadow" (listShadowEffects, writes depth z/w), "distorter" (listDistortEffects).
        /// </summary>
        public static byte[] ModelMgfx(string kind, Vector4 colour)
        {
            // Four defaults make a 4-column vector, so in a pixel shader its define reads the
            // whole register with no swizzle.
            P diffuse = P.Vector("DiffuseColor", colour.X, colour.Y, colour.Z, colour.W);
            // Each call makes a fresh effect. Because the static vertex shader counter differs
            // between calls, two calls with the same arguments still give different bytes and
            // therefore different cache keys.
            MgfxEffect fx = new MgfxEffect();
            switch (kind)
            {
                case "opaque":
                    {
                        // Of these parameters, the shaders name only World, ViewProj and
                        // DiffuseColor. The rest stay in the parameter list with their defaults,
                        // including lights, an array of four structs with four members each.
                        fx.Param(P.Matrix("World"), P.Texture2D("shadowMap"),
                            P.Vector("ambient", 4), P.Vector("light1Pos", 3), P.Vector("light1Color", 4),
                            P.Vector("specularColor", 4), P.Float("specularIntensity"), P.Float("specularPower"),
                            P.Int("numLights"), P.Vector("CameraPosition", 3), P.Matrix("ViewProj"), P.Matrix("LightViewProj"),
                            P.Float("gTimer"),
                            P.StructArray("lights", 4, P.Vector("position", 3), P.Float("falloff"), P.Float("range"), P.Vector("color", 3)),
                            P.Float("animation"), P.Texture2D("AnimationTexture"), P.Float("BoneDelta"), P.Float("RowDelta"),
                            diffuse);
                        string decls = "varying vec3 vNormal;";
                        int vs = fx.VertexShader(U("World", "ViewProj"), ModelAttributes, decls,
                            PlainWorld + "gl_Position = wp * ViewProj;\nvNormal = wn;");
                        int vsi = fx.VertexShader(U("World", "ViewProj"), InstancedAttributes, decls,
                            InstancedWorld + "gl_Position = wp * ViewProj;\nvNormal = wn;");
                        // Lambert uses the fixed direction normalize(0.3, 1, 0.5): a surface
                        // facing that direction shows the full colour, and one facing away shows
                        // 75% of it. A zero normal (len 0) counts as fully lit instead of dividing
                        // by zero.
                        int ps = fx.PixelShader(U("DiffuseColor"), null, decls,
                            "float len = length(vNormal);\n" +
                            "float lambert = len > 0.0 ? max(dot(vNormal / len, normalize(vec3(0.3, 1.0, 0.5))), 0.0) : 1.0;\n" +
                            "gl_FragData[0] = vec4(DiffuseColor.rgb * (0.75 + 0.25 * lambert), DiffuseColor.a);\n" +
                            "gl_FragData[1] = vec4(0.0);");
                        // Both techniques share the same pixel shader and differ only in their
                        // vertex input.
                        return fx.Tech("NoInstancing", (vs, ps)).Tech("HardwareInstancing", (vsi, ps)).ToBytes();
                    }
                case "alpha":
                    {
                        fx.Param(P.Matrix("World"), P.Vector("CameraPosition", 3), P.Matrix("ViewProj"), P.Float("gTimer"), diffuse);
                        int vs = fx.VertexShader(U("World", "ViewProj"), ModelAttributes, "",
                            PlainWorld + "gl_Position = wp * ViewProj;");
                        int vsi = fx.VertexShader(U("World", "ViewProj"), InstancedAttributes, "",
                            InstancedWorld + "gl_Position = wp * ViewProj;");
                        int ps = fx.PixelShader(U("DiffuseColor"), null, "",
                            "gl_FragData[0] = DiffuseColor;\n" +
                            "gl_FragData[1] = vec4(0.0);");
                        // Each technique gets two identical passes, P0 and P1, so the part is
                        // drawn twice with the same shaders.
                        return fx.Tech("NoInstancing", (vs, ps), (vs, ps)).Tech("HardwareInstancing", (vsi, ps), (vsi, ps)).ToBytes();
                    }
                case "shadow":
                    {
                        fx.Param(P.Matrix("World"), P.Matrix("LightViewProj"),
                            P.Float("animation"), P.Texture2D("AnimationTexture"), P.Float("BoneDelta"), P.Float("RowDelta"),
                            diffuse);
                        string decls = "varying vec2 vDepth;";
                        // vDepth is copied inside main, before the appended posFixup lines rewrite
                        // z, so it holds the XNA clip-space z and w. The pixel shader then stores
                        // their ratio.
                        int vs = fx.VertexShader(U("World", "LightViewProj"), ModelAttributes, decls,
                            PlainWorld + "gl_Position = wp * LightViewProj;\nvDepth = gl_Position.zw;");
                        int vsi = fx.VertexShader(U("World", "LightViewProj"), InstancedAttributes, decls,
                            InstancedWorld + "gl_Position = wp * LightViewProj;\nvDepth = gl_Position.zw;");
                        int ps = fx.PixelShader(null, null, decls,
                            "gl_FragData[0] = vec4(vDepth.x / vDepth.y, 0.0, 0.0, 1.0);");
                        // The two Skinned techniques reuse the same shader pairs as the plain
                        // techniques.
                        return fx.Tech("NoInstancing", (vs, ps)).Tech("HardwareInstancing", (vsi, ps))
                                 .Tech("SkinnedNoInstancing", (vs, ps)).Tech("SkinnedHardwareInstancing", (vsi, ps)).ToBytes();
                    }
                case "distorter":
                    {
                        fx.Param(P.Matrix("World"), P.Matrix("View"), P.Matrix("ViewProj"), diffuse);
                        int vs = fx.VertexShader(U("World", "ViewProj"), ModelAttributes, "",
                            PlainWorld + "gl_Position = wp * ViewProj;");
                        // Under Distort's formula this colour means no shift: red and green sit at
                        // the neutral 0.5, and a blue of 0 zeroes the shift anyway.
                        int ps = fx.PixelShader(null, null, "",
                            "gl_FragData[0] = vec4(0.5, 0.5, 0.0, 0.0);");
                        // This is the only kind with a single technique and no instanced vertex
                        // shader.
                        return fx.Tech("Distorter", (vs, ps)).ToBytes();
                    }
                default:
                    // Any other kind string throws, and the message names the kind.
                    throw new ArgumentException("unknown model effect kind " + kind, nameof(kind));
            }
        }
    }
}
