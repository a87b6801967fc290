/*
 * Holds one loaded mesh part: its buffers, bounds, effect and animation references. Parts can be
 * ordered by the top of their bounding box, through CompareTo or through the ascending and
 * descending comparers. Initialize takes the graphics device after loading; if the first vertex
 * element is a Vector4 position, it rewrites every vertex so that position is stored as a
 * HalfVector4, and swaps in the new buffer and declaration. The other vertex bytes are copied
 * unchanged.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Graphics.PackedVector;

namespace CYLATO
{
	/// <summary>
	/// A Geometric Model
	/// </summary>
	public class ModelPart : IComparable<ModelPart>
	{
		#region Constructor
		const int SizeOfVector4 = 16;
		const int SizeOfMatrix = 64;

		/// <summary>
		/// Private, so parts are built only through reflection-based deserialization or from inside
		/// the class.
		/// </summary>
		private ModelPart()
		{
		}
		#endregion
		#region Attributes
		/// <summary>
		/// Reference to the model datas
		/// </summary>
		[ContentSerializer]
		public AnimatedData animData;
		/// <summary>
		/// Count of triangles that are found on the
		/// model
		/// </summary>
		[ContentSerializer]
		public int TriangleCount;
		/// <summary>
		/// Count of indexes that are found on the
		/// model
		/// </summary>
		[ContentSerializer]
		public int IndexCount;
		/// <summary>
		/// Count of vertexes that are found on the
		/// model
		/// </summary>
		[ContentSerializer]
		public int VertexCount;
		/// <summary>
		/// Vertexes of the current model
		/// </summary>
		[ContentSerializer]
		public VertexBuffer VertexBuffer;
		/// <summary>
		/// Indexes containing the triangle ids regrouping
		/// all the vertexes
		/// </summary>
		[ContentSerializer]
		public IndexBuffer IndexBuffer;
		/// <summary>
		/// The model bounding box
		/// </summary>
		[ContentSerializer]
		public BoundingBox   bb;
		/// <summary>
		/// The model bounding sphere
		/// </summary>
		[ContentSerializer]
		public BoundingSphere bs;
		/// <summary>
		/// Associated Custom hlsl effect
		/// </summary>
		[ContentSerializer(SharedResource = true)]
		public Effect Effect;
		/// <summary>
		/// Reference to the animation player
		/// </summary>
		[ContentSerializerIgnore]
		public AnimationPlayer animPlayer;
		/// <summary>
		/// Reference to the animation clip
		/// </summary>
		[ContentSerializerIgnore]
		public Animation animclip;
		/// <summary>
		/// Technique for non instanciation.
		/// </summary>
		[ContentSerializerIgnore]
		public EffectTechnique NoInstancTech;
		/// <summary>
		/// Technique for instanciation.
		/// </summary>
		[ContentSerializerIgnore]
		public EffectTechnique InstancTech;
		/// <summary>
		/// World matrix effect parameter.
		/// </summary>
		[ContentSerializerIgnore]
		public EffectParameter WorldParam;
		/// <summary>
		/// Shadow map effect parameter.
		/// </summary>
		[ContentSerializerIgnore]
		public EffectParameter ShadowMapParam;
		#endregion
		#region pointers
		GraphicsDevice graphicsDevice;
		#endregion

		/// <summary>
		/// Sort predicate
		/// </summary>
		/// <param name="obj">Sortable object</param>
		/// <returns>Comparison of the bounding box tops</returns>
		public int CompareTo(ModelPart obj)
		{
			// Orders ascending by bb.Max.Y, and float.CompareTo places a NaN top before all
			// numbers.
			return this.bb.Max.Y.CompareTo(obj.bb.Max.Y);
		}
		/// <summary>
		/// Sort Ascending
		/// </summary>
		/// <returns>An ascending comparer</returns>
		public static IComparer<ModelPart> sortAscending()
		{
			return new sortAscendingHelper();
		}
		/// <summary>
		/// Ascending predicate
		/// </summary>
		public class sortAscendingHelper : IComparer<ModelPart>
		{
			/// <summary>
			/// Compares two model parts by the top of their bounding box.
			/// </summary>
			/// <param name="a">First model part</param>
			/// <param name="b">Second model part</param>
			/// <returns>1, -1 or 0</returns>
			public int Compare(ModelPart a, ModelPart b)
			{
				// Gives the same order as CompareTo for ordinary values, but a NaN top fails both
				// tests and compares equal to everything.
				if (a.bb.Max.Y > b.bb.Max.Y)
				{
					return 1;
				}
				if (a.bb.Max.Y < b.bb.Max.Y)
				{
					return -1;
				}
				return 0;
			}
		}
		/// <summary>
		/// Sort Descending
		/// </summary>
		/// <returns>A descending comparer</returns>
		public static IComparer<ModelPart> sortDescending()
		{
			return new sortDescendingHelper();
		}
		/// <summary>
		/// Descending predicate
		/// </summary>
		public class sortDescendingHelper : IComparer<ModelPart>
		{
			/// <summary>
			/// Compares two model parts by the top of their bounding box.
			/// </summary>
			/// <param name="a">First model part</param>
			/// <param name="b">Second model part</param>
			/// <returns>1, -1 or 0</returns>
			public int Compare(ModelPart a, ModelPart b)
			{
				// Reverse of the ascending helper, so the part with the higher top comes first.
				// Equal tops return 0, and List.Sort is not stable, so such parts may end up in
				// any order.
				if (a.bb.Max.Y < b.bb.Max.Y)
				{
					return 1;
				}
				if (a.bb.Max.Y > b.bb.Max.Y)
				{
					return -1;
				}
				return 0;
			}
		}
		/// <summary>
		/// Device initialization
		/// </summary>
		internal void Initialize(GraphicsDevice device)
		{
			graphicsDevice = device;
			VertexElement[] elem = VertexBuffer.VertexDeclaration.GetVertexElements();
			// Only a Vector4 position in the first element is repacked. Afterwards its format is
			// HalfVector4, so a second Initialize leaves the buffer as it is.
			if (elem[0].VertexElementUsage == VertexElementUsage.Position && elem[0].VertexElementFormat == VertexElementFormat.Vector4)
			{
				int srcStride = VertexBuffer.VertexDeclaration.VertexStride;
				// The position shrinks from 16 bytes to 8, yet the stride drops by only 4, because
				// the copy below keeps the source's w float.
				int dstStride = srcStride - 4;
				byte[] src = new byte[VertexBuffer.VertexCount * srcStride];
				VertexBuffer.GetData(src);
				byte[] dst = new byte[VertexBuffer.VertexCount * dstStride];
				int idx1 = 0;
				int idx2 = 0;
				for (int i = 0; i < VertexBuffer.VertexCount; i++)
				{
					float x = BitConverter.ToSingle(src, idx1);
					float y = BitConverter.ToSingle(src, idx1 + 4);
					float z = BitConverter.ToSingle(src, idx1 + 8);
					// Only x, y and z are read, and w is written as 1. Half precision keeps about
					// three significant digits and cannot hold magnitudes above 65504.
					HalfVector4 v = new HalfVector4(x, y, z, 1.0f);
					// PackedValue is 64 bits, so GetBytes yields exactly the 8 bytes copied below.
					byte[] xyzw = BitConverter.GetBytes(v.PackedValue);
					dst[idx2 + 0] = xyzw[0];
					dst[idx2 + 1] = xyzw[1];
					dst[idx2 + 2] = xyzw[2];
					dst[idx2 + 3] = xyzw[3];
					dst[idx2 + 4] = xyzw[4];
					dst[idx2 + 5] = xyzw[5];
					dst[idx2 + 6] = xyzw[6];
					dst[idx2 + 7] = xyzw[7];

					// The copy starts at source offset 12, the old w float, so those 4 bytes land
					// right after the packed position. Every later element moves back by 4.
					for (int j = 0; j < srcStride - 12; j++)
					{
                        dst[idx2 + 8 + j] = src[idx1 + 12 + j];
					}
					idx1 += srcStride;
					idx2 += dstStride;
				}
				// The new declaration must match the rewritten bytes: position becomes
				// HalfVector4, and every later element shifts back by the same 4 bytes.
				elem[0].VertexElementFormat = VertexElementFormat.HalfVector4;
				for (int i = 1; i < elem.Length; i++)
				{
					elem[i].Offset -= 4;
				}
				VertexDeclaration vxd = new VertexDeclaration(elem);
				VertexBuffer nvb = new VertexBuffer(device, vxd, VertexBuffer.VertexCount, BufferUsage.None);
				nvb.SetData(dst);
				// The old buffer is disposed before the field points to the new one, so any other
				// holder of the old reference is left with a disposed buffer.
				VertexBuffer.Dispose();
				VertexBuffer = nvb;
			}
		}
    }
}
