/*
 * Mgfx: a small writer of MGFX bytes (MonoGame's compiled effect, version 11, OpenGL profile) from a
 * description: parameters (scalars, vectors, matrices, textures, arrays, arrays of structs), constant
 * buffers, GLSL shaders with their samplers and attributes, techniques and passes. mgfxc cannot run on
 * this machine, so the content builder writes effects with this. The effect key in the header is a hash
 * of the body, so two different effects never share MonoGame's effect cache entry.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework.Graphics;

namespace ContentBuilder
{
    /// <summary>EffectParameterClass values as MGFX stores them.</summary>
    enum MgfxClass : byte { Scalar = 0, Vector = 1, Matrix = 2, Object = 3, Struct = 4 }

    /// <summary>EffectParameterType values as MGFX stores them.</summary>
    enum MgfxType : byte { Void = 0, Bool = 1, Int = 2, Float = 3, Texture2D = 7, Texture3D = 8 }

    /// <summary>One effect parameter (or array element, or struct member).</summary>
    sealed class MgfxParam
    {
        public MgfxClass Class;
        public MgfxType Type;
        public string Name = "";
        public byte Rows, Columns;
        public readonly List<MgfxParam> Elements = new List<MgfxParam>();
        public readonly List<MgfxParam> Members = new List<MgfxParam>();
        /// <summary>Rows x Columns default values (row by row); zeros when null.</summary>
        public float[] Defaults;

        public static MgfxParam Float(string name, float value = 0f)
        {
            return new MgfxParam { Class = MgfxClass.Scalar, Type = MgfxType.Float, Name = name, Rows = 1, Columns = 1, Defaults = new[] { value } };
        }

        public static MgfxParam Int(string name, int value = 0)
        {
            return new MgfxParam { Class = MgfxClass.Scalar, Type = MgfxType.Int, Name = name, Rows = 1, Columns = 1, Defaults = new float[] { value } };
        }

        /// <summary>A float vector of size 2..4.</summary>
        public static MgfxParam Vector(string name, int size)
        {
            return new MgfxParam { Class = MgfxClass.Vector, Type = MgfxType.Float, Name = name, Rows = 1, Columns = (byte)size, Defaults = new float[size] };
        }

        /// <summary>A float vector whose size is the number of default values.</summary>
        public static MgfxParam Vector(string name, params float[] defaults)
        {
            return new MgfxParam { Class = MgfxClass.Vector, Type = MgfxType.Float, Name = name, Rows = 1, Columns = (byte)defaults.Length, Defaults = (float[])defaults.Clone() };
        }

        /// <summary>A 4x4 float matrix, identity by default.</summary>
        public static MgfxParam Matrix(string name)
        {
            return new MgfxParam
            {
                Class = MgfxClass.Matrix, Type = MgfxType.Float, Name = name, Rows = 4, Columns = 4,
                Defaults = new float[] { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1 }
            };
        }

        public static MgfxParam Texture2D(string name)
        {
            return new MgfxParam { Class = MgfxClass.Object, Type = MgfxType.Texture2D, Name = name };
        }

        public static MgfxParam Texture3D(string name)
        {
            return new MgfxParam { Class = MgfxClass.Object, Type = MgfxType.Texture3D, Name = name };
        }

        /// <summary>An array of count unnamed copies of element; the parent carries the element's class, type and shape.</summary>
        public static MgfxParam Array(string name, MgfxParam element, int count)
        {
            MgfxParam p = new MgfxParam { Class = element.Class, Type = element.Type, Name = name, Rows = element.Rows, Columns = element.Columns };
            for (int i = 0; i < count; i++)
            {
                MgfxParam e = element.Copy();
                e.Name = "";
                p.Elements.Add(e);
            }
            return p;
        }

        /// <summary>An array of count unnamed structs, each with copies of the given members.</summary>
        public static MgfxParam StructArray(string name, int count, params MgfxParam[] members)
        {
            MgfxParam s = new MgfxParam { Class = MgfxClass.Struct, Type = MgfxType.Void };
            foreach (MgfxParam m in members) s.Members.Add(m);
            return Array(name, s, count);
        }

        public MgfxParam Copy()
        {
            MgfxParam p = new MgfxParam { Class = Class, Type = Type, Name = Name, Rows = Rows, Columns = Columns, Defaults = Defaults == null ? null : (float[])Defaults.Clone() };
            foreach (MgfxParam e in Elements) p.Elements.Add(e.Copy());
            foreach (MgfxParam m in Members) p.Members.Add(m.Copy());
            return p;
        }

        /// <summary>vec4 registers it takes in a constant buffer (as MonoGame's ConstantBuffer lays it out).</summary>
        public int Registers
        {
            get
            {
                if (Elements.Count > 0) return Elements.Sum(e => e.Registers);
                if (Members.Count > 0 || Class == MgfxClass.Object) throw new InvalidOperationException(Name + " cannot go into a constant buffer");
                return Class == MgfxClass.Matrix ? Columns : Rows;
            }
        }

        internal void Write(BinaryWriter w)
        {
            w.Write((byte)Class);
            w.Write((byte)Type);
            w.Write(Name ?? "");
            w.Write("");            // semantic
            w.Write(0);             // annotations
            w.Write(Rows);
            w.Write(Columns);
            WriteList(w, Elements);
            WriteList(w, Members);
            if (Elements.Count == 0 && Members.Count == 0 && (Type == MgfxType.Bool || Type == MgfxType.Int || Type == MgfxType.Float))
            {
                for (int i = 0; i < Rows * Columns; i++)
                    w.Write(Defaults != null && i < Defaults.Length ? Defaults[i] : 0f);
            }
        }

        internal static void WriteList(BinaryWriter w, List<MgfxParam> list)
        {
            w.Write(list.Count);
            foreach (MgfxParam p in list) p.Write(w);
        }
    }

    /// <summary>
    /// A texture sampler of a shader: its GLSL name, texture slot and the texture parameter it reads.
    /// MonoGame's pass Apply sets device.Textures[slot] to that parameter's texture (null when never set).
    /// A sampler made with Fixed(...) has no parameter: it reads whatever the code put in
    /// device.Textures[slot] (XNA's behaviour). It stays out of the MGFX sampler table, so Apply leaves
    /// that slot alone, and the GLSL ties it to its unit with layout(binding) from
    /// GL_ARB_shading_language_420pack (unit 0, the GL default, where the extension is missing).
    /// </summary>
    sealed class MgfxSampler
    {
        public string GlslName;
        public int Slot;
        public string Parameter;
        public bool Volume;

        public MgfxSampler(string glslName, int slot, string parameter, bool volume = false)
        {
            GlslName = glslName; Slot = slot; Parameter = parameter; Volume = volume;
        }

        /// <summary>A 2D sampler reading device.Textures[slot] as the code left it.</summary>
        public static MgfxSampler Fixed(string glslName, int slot)
        {
            return new MgfxSampler(glslName, slot, null);
        }

        public bool IsFixed { get { return Parameter == null; } }
    }

    /// <summary>A vertex attribute: GLSL name and the vertex element (usage, index) it is bound to.</summary>
    sealed class MgfxAttribute
    {
        public string GlslName;
        public VertexElementUsage Usage;
        public int Index;

        public MgfxAttribute(string glslName, VertexElementUsage usage, int index)
        {
            GlslName = glslName; Usage = usage; Index = index;
        }
    }

    /// <summary>
    /// Builds one effect. Shaders are written as GLSL 1.10 (no #version). Each shader gets its own
    /// constant buffer (vs_uniforms_vec4 / ps_uniforms_vec4) holding the parameters it names; the
    /// builder prepends the declarations and #defines that let the GLSL use those parameters by name:
    /// scalars as floats, vectors as vecN, matrices as mat4 (use `v * M`, row vectors as in XNA),
    /// arrays as NAME(i). Vertex shaders get `uniform vec4 posFixup;` and the fix-up at the end of main.
    /// </summary>
    sealed class MgfxEffect
    {
        sealed class Buffer { public string Name; public List<int> Parameters = new List<int>(); public List<int> Offsets = new List<int>(); public int Size; }
        sealed class Shader { public bool Vertex; public string Glsl; public List<MgfxSampler> Samplers; public int Buffer = -1; public List<MgfxAttribute> Attributes; }
        sealed class Pass { public string Name; public int Vertex, Pixel; }
        sealed class Technique { public string Name; public List<Pass> Passes = new List<Pass>(); }

        readonly List<MgfxParam> parameters = new List<MgfxParam>();
        readonly List<Buffer> buffers = new List<Buffer>();
        readonly List<Shader> shaders = new List<Shader>();
        readonly List<Technique> techniques = new List<Technique>();

        public MgfxEffect Param(params MgfxParam[] ps)
        {
            foreach (MgfxParam p in ps)
            {
                if (IndexOf(p.Name) >= 0) throw new ArgumentException("duplicate parameter " + p.Name);
                parameters.Add(p);
            }
            return this;
        }

        int IndexOf(string name)
        {
            return parameters.FindIndex(p => p.Name == name);
        }

        MgfxParam Get(string name)
        {
            int i = IndexOf(name);
            if (i < 0) throw new ArgumentException("no parameter " + name);
            return parameters[i];
        }

        /// <summary>Declarations for a constant buffer and #defines naming its parameters.</summary>
        string Uniforms(string glslName, string[] names, out int buffer)
        {
            buffer = -1;
            if (names == null || names.Length == 0) return "";
            Buffer b = new Buffer { Name = glslName };
            StringBuilder defines = new StringBuilder();
            int reg = 0;
            foreach (string name in names)
            {
                MgfxParam p = Get(name);
                b.Parameters.Add(IndexOf(name));
                b.Offsets.Add(reg * 16);
                defines.Append("#define ").Append(name).Append(Accessor(glslName, p, reg)).Append('\n');
                reg += p.Registers;
            }
            b.Size = reg * 16;
            buffers.Add(b);
            buffer = buffers.Count - 1;
            return "uniform vec4 " + glslName + "[" + reg + "];\n" + defines;
        }

        static string Accessor(string arr, MgfxParam p, int reg)
        {
            if (p.Elements.Count > 0)
            {
                MgfxParam e = p.Elements[0];
                if (e.Class == MgfxClass.Matrix) throw new NotSupportedException("matrix arrays");
                return "(i) " + arr + "[" + reg + " + int(i)]" + Swizzle(e);
            }
            if (p.Class == MgfxClass.Matrix)
                return " mat4(" + arr + "[" + reg + "], " + arr + "[" + (reg + 1) + "], " + arr + "[" + (reg + 2) + "], " + arr + "[" + (reg + 3) + "])";
            return " " + arr + "[" + reg + "]" + Swizzle(p);
        }

        static string Swizzle(MgfxParam p)
        {
            switch (p.Columns)
            {
                case 1: return ".x";
                case 2: return ".xy";
                case 3: return ".xyz";
                default: return "";
            }
        }

        /// <summary>
        /// Adds a vertex shader. decls: extra GLSL declarations (varyings); main: the body of main(),
        /// which must set gl_Position in XNA clip space (the fix-up is appended). Returns its index.
        /// </summary>
        static int vertexShaderCount;

        public int VertexShader(string[] uniforms, MgfxAttribute[] attributes, string decls, string main)
        {
            StringBuilder s = new StringBuilder();
            // MonoGame links one GL program per pair of shader texts and reads the attribute
            // locations only for the effect that linked it first, so every vertex shader's text
            // is made unique.
            s.Append("// vertex shader ").Append(++vertexShaderCount).Append('\n');
            int buffer;
            s.Append(Uniforms("vs_uniforms_vec4", uniforms, out buffer));
            s.Append("uniform vec4 posFixup;\n");
            foreach (MgfxAttribute a in attributes) s.Append("attribute vec4 ").Append(a.GlslName).Append(";\n");
            s.Append(decls).Append('\n');
            s.Append("void main()\n{\n").Append(main).Append('\n');
            s.Append("gl_Position.y = gl_Position.y * posFixup.y;\n");
            s.Append("gl_Position.xy += posFixup.zw * gl_Position.ww;\n");
            s.Append("gl_Position.z = gl_Position.z * 2.0 - gl_Position.w;\n}\n");
            shaders.Add(new Shader { Vertex = true, Glsl = s.ToString(), Samplers = new List<MgfxSampler>(), Buffer = buffer, Attributes = new List<MgfxAttribute>(attributes) });
            return shaders.Count - 1;
        }

        /// <summary>Adds a pixel shader (samplers are declared for it). Returns its index.</summary>
        public int PixelShader(string[] uniforms, MgfxSampler[] samplers, string decls, string main)
        {
            StringBuilder s = new StringBuilder();
            samplers = samplers ?? new MgfxSampler[0];
            // An #extension line must come before anything else in the shader.
            if (samplers.Any(sm => sm.IsFixed)) s.Append("#extension GL_ARB_shading_language_420pack : enable\n");
            int buffer;
            s.Append(Uniforms("ps_uniforms_vec4", uniforms, out buffer));
            foreach (MgfxSampler sm in samplers)
            {
                string type = sm.Volume ? "sampler3D " : "sampler2D ";
                if (sm.IsFixed)
                {
                    s.Append("#ifdef GL_ARB_shading_language_420pack\n");
                    s.Append("layout(binding = ").Append(sm.Slot).Append(") uniform ").Append(type).Append(sm.GlslName).Append(";\n");
                    s.Append("#else\n");
                    s.Append("uniform ").Append(type).Append(sm.GlslName).Append(";\n");
                    s.Append("#endif\n");
                    continue;
                }
                MgfxParam t = Get(sm.Parameter);
                if (t.Type != (sm.Volume ? MgfxType.Texture3D : MgfxType.Texture2D)) throw new ArgumentException(sm.Parameter + " has the wrong texture type");
                s.Append("uniform ").Append(type).Append(sm.GlslName).Append(";\n");
            }
            s.Append(decls).Append('\n');
            s.Append("void main()\n{\n").Append(main).Append("\n}\n");
            shaders.Add(new Shader { Vertex = false, Glsl = s.ToString(), Samplers = samplers.Where(sm => !sm.IsFixed).ToList(), Buffer = buffer, Attributes = new List<MgfxAttribute>() });
            return shaders.Count - 1;
        }

        /// <summary>Adds a technique whose passes are (vertex shader, pixel shader) pairs named P0, P1, ...</summary>
        public MgfxEffect Tech(string name, params (int vs, int ps)[] passes)
        {
            Technique t = new Technique { Name = name };
            for (int i = 0; i < passes.Length; i++)
                t.Passes.Add(new Pass { Name = "P" + i.ToString(CultureInfo.InvariantCulture), Vertex = passes[i].vs, Pixel = passes[i].ps });
            techniques.Add(t);
            return this;
        }

        public byte[] ToBytes()
        {
            byte[] body;
            using (MemoryStream ms = new MemoryStream())
            using (BinaryWriter w = new BinaryWriter(ms, Encoding.UTF8))
            {
                w.Write(buffers.Count);
                foreach (Buffer b in buffers)
                {
                    w.Write(b.Name);
                    w.Write((short)b.Size);
                    w.Write(b.Parameters.Count);
                    for (int i = 0; i < b.Parameters.Count; i++)
                    {
                        w.Write(b.Parameters[i]);
                        w.Write((ushort)b.Offsets[i]);
                    }
                }

                w.Write(shaders.Count);
                foreach (Shader sh in shaders)
                {
                    w.Write(sh.Vertex);
                    w.Write("Effects.cs");
                    w.Write("main");
                    byte[] code = Encoding.ASCII.GetBytes(sh.Glsl);
                    w.Write(code.Length);
                    w.Write(code);
                    w.Write((byte)sh.Samplers.Count);
                    foreach (MgfxSampler sm in sh.Samplers)
                    {
                        w.Write((byte)(sm.Volume ? 2 : 0));
                        w.Write((byte)sm.Slot);
                        w.Write((byte)sm.Slot);
                        w.Write(false);
                        w.Write(sm.GlslName);
                        w.Write((byte)IndexOf(sm.Parameter));
                    }
                    if (sh.Buffer >= 0) { w.Write((byte)1); w.Write((byte)sh.Buffer); }
                    else w.Write((byte)0);
                    w.Write((byte)sh.Attributes.Count);
                    foreach (MgfxAttribute a in sh.Attributes)
                    {
                        w.Write(a.GlslName);
                        w.Write((byte)a.Usage);
                        w.Write((byte)a.Index);
                        w.Write((short)0);
                    }
                }

                MgfxParam.WriteList(w, parameters);

                w.Write(techniques.Count);
                foreach (Technique t in techniques)
                {
                    w.Write(t.Name);
                    w.Write(0);
                    w.Write(t.Passes.Count);
                    foreach (Pass p in t.Passes)
                    {
                        w.Write(p.Name);
                        w.Write(0);
                        w.Write(p.Vertex);
                        w.Write(p.Pixel);
                        w.Write(false);
                        w.Write(false);
                        w.Write(false);
                    }
                }
                w.Flush();
                body = ms.ToArray();
            }

            // FNV-1a over the body: the effect cache key.
            uint hash = 2166136261;
            foreach (byte b in body) { hash ^= b; hash *= 16777619; }

            using (MemoryStream ms = new MemoryStream())
            using (BinaryWriter w = new BinaryWriter(ms))
            {
                w.Write(Encoding.ASCII.GetBytes("MGFX"));
                w.Write((byte)11);
                w.Write((byte)0);
                w.Write((int)hash);
                w.Write(body);
                w.Write(Encoding.ASCII.GetBytes("MGFX"));
                w.Flush();
                return ms.ToArray();
            }
        }
    }
}
