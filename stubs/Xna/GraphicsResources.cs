// Stands in for XNA 4.0's Microsoft.Xna.Framework.Graphics resources: vertex and index buffers keep what
// is put in them (SetData/GetData round-trip), textures keep only their size, effects take any parameter
// or technique name, SpriteBatch draws nothing, SpriteFont measures with a fixed glyph size, Model holds
// its meshes, parts and bones.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.InteropServices;

namespace Microsoft.Xna.Framework.Graphics
{
    public abstract class GraphicsResource : IDisposable
    {
        protected GraphicsResource(GraphicsDevice graphicsDevice)
        {
            GraphicsDevice = graphicsDevice;
        }

        public GraphicsDevice GraphicsDevice { get; private set; }

        /// <summary>
        /// Releases nothing and marks nothing, so a disposed resource keeps working; XNA's frees
        /// it, and later use throws ObjectDisposedException.
        /// </summary>
        public void Dispose()
        {
        }
    }

    // Bytes of a vertex or index buffer; elements are copied in and out at a byte offset with a stride.
    internal sealed class ResourceData
    {
        private readonly byte[] bytes;

        internal ResourceData(int size)
        {
            bytes = new byte[size];
        }

        internal void Set<T>(int offsetInBytes, T[] data, int startIndex, int elementCount, int stride) where T : struct
        {
            int size = Marshal.SizeOf(typeof(T));
            if (stride == 0)
                stride = size;
            GCHandle handle = GCHandle.Alloc(data, GCHandleType.Pinned);
            try
            {
                IntPtr start = handle.AddrOfPinnedObject();
                for (int i = 0; i < elementCount; i++)
                    Marshal.Copy(start + (startIndex + i) * size, bytes, offsetInBytes + i * stride, size);
            }
            finally
            {
                handle.Free();
            }
        }

        internal void Get<T>(int offsetInBytes, T[] data, int startIndex, int elementCount, int stride) where T : struct
        {
            int size = Marshal.SizeOf(typeof(T));
            if (stride == 0)
                stride = size;
            GCHandle handle = GCHandle.Alloc(data, GCHandleType.Pinned);
            try
            {
                IntPtr start = handle.AddrOfPinnedObject();
                for (int i = 0; i < elementCount; i++)
                    Marshal.Copy(bytes, offsetInBytes + i * stride, start + (startIndex + i) * size, size);
            }
            finally
            {
                handle.Free();
            }
        }
    }

    public class VertexBuffer : GraphicsResource
    {
        private readonly ResourceData data;

        public VertexBuffer(GraphicsDevice graphicsDevice, Type type, int vertexCount, BufferUsage bufferUsage)
            : base(graphicsDevice)
        {
            // The stride is the marshalled size of the type, so any struct is accepted; XNA's
            // takes the declaration from the type's IVertexType and throws for a type that lacks
            // one.
            VertexDeclaration = new VertexDeclaration(Marshal.SizeOf(type));
            data = new ResourceData(vertexCount * VertexDeclaration.VertexStride);
        }

        public VertexDeclaration VertexDeclaration { get; private set; }

        public void SetData<T>(T[] data, int startIndex, int elementCount) where T : struct
        {
            this.data.Set(0, data, startIndex, elementCount, VertexDeclaration.VertexStride);
        }

        public void SetData<T>(int offsetInBytes, T[] data, int startIndex, int elementCount, int vertexStride) where T : struct
        {
            this.data.Set(offsetInBytes, data, startIndex, elementCount, vertexStride);
        }

        /// <summary>
        /// Reads back what was set even from a buffer created WriteOnly, and IndexBuffer.GetData
        /// does the same; XNA's throws NotSupportedException for such a buffer.
        /// </summary>
        public void GetData<T>(int offsetInBytes, T[] data, int startIndex, int elementCount, int vertexStride) where T : struct
        {
            this.data.Get(offsetInBytes, data, startIndex, elementCount, vertexStride);
        }
    }

    public class DynamicVertexBuffer : VertexBuffer
    {
        public DynamicVertexBuffer(GraphicsDevice graphicsDevice, Type type, int vertexCount, BufferUsage bufferUsage)
            : base(graphicsDevice, type, vertexCount, bufferUsage)
        {
        }

        public void SetData<T>(int offsetInBytes, T[] data, int startIndex, int elementCount, int vertexStride, SetDataOptions options) where T : struct
        {
            SetData(offsetInBytes, data, startIndex, elementCount, vertexStride);
        }
    }

    public class IndexBuffer : GraphicsResource
    {
        private readonly ResourceData data;

        public IndexBuffer(GraphicsDevice graphicsDevice, IndexElementSize indexElementSize, int indexCount, BufferUsage usage)
            : base(graphicsDevice)
        {
            IndexElementSize = indexElementSize;
            data = new ResourceData(indexCount * 2);
        }

        public IndexElementSize IndexElementSize { get; private set; }

        public void SetData<T>(T[] data) where T : struct
        {
            this.data.Set(0, data, 0, data.Length, 0);
        }

        public void GetData<T>(int offsetInBytes, T[] data, int startIndex, int elementCount) where T : struct
        {
            this.data.Get(offsetInBytes, data, startIndex, elementCount, 0);
        }
    }

    public abstract class Texture : GraphicsResource
    {
        protected Texture(GraphicsDevice graphicsDevice)
            : base(graphicsDevice)
        {
        }
    }

    public class Texture2D : Texture
    {
        public Texture2D(GraphicsDevice graphicsDevice, int width, int height)
            : base(graphicsDevice)
        {
            Width = width;
            Height = height;
        }

        public int Width { get; private set; }

        public int Height { get; private set; }

        /// <summary>
        /// Pixel data is thrown away and its length never checked; XNA's copies it into the
        /// texture.
        /// </summary>
        public void SetData<T>(T[] data) where T : struct
        {
        }
    }

    public class RenderTarget2D : Texture2D
    {
        public RenderTarget2D(GraphicsDevice graphicsDevice, int width, int height, bool mipMap, SurfaceFormat preferredFormat, DepthFormat preferredDepthFormat)
            : base(graphicsDevice, width, height)
        {
        }
    }

    public class TextureCube : Texture
    {
        internal TextureCube(GraphicsDevice graphicsDevice)
            : base(graphicsDevice)
        {
        }
    }

    public sealed class EffectParameter
    {
        private object value;

        internal EffectParameter(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        internal EffectParameter Copy()
        {
            EffectParameter copy = new EffectParameter(Name);
            copy.value = value is Array ? ((Array)value).Clone() : value;
            return copy;
        }

        /// <summary>
        /// Any value replaces the last, whatever its type; XNA's throws InvalidCastException when
        /// the type does not match the parameter's declared one.
        /// </summary>
        public void SetValue(bool value) { this.value = value; }
        public void SetValue(float value) { this.value = value; }
        public void SetValue(float[] value) { this.value = value; }
        public void SetValue(Matrix value) { this.value = value; }
        public void SetValue(Texture value) { this.value = value; }
        public void SetValue(Vector2 value) { this.value = value; }
        public void SetValue(Vector2[] value) { this.value = value; }
        public void SetValue(Vector3 value) { this.value = value; }
        public void SetValue(Vector4 value) { this.value = value; }

        public Texture2D GetValueTexture2D()
        {
            return value as Texture2D;
        }
    }

    // Any name gives a parameter; the same name gives the same one.
    public sealed class EffectParameterCollection
    {
        private readonly Dictionary<string, EffectParameter> parameters = new Dictionary<string, EffectParameter>();

        internal EffectParameterCollection Copy()
        {
            EffectParameterCollection copy = new EffectParameterCollection();
            foreach (KeyValuePair<string, EffectParameter> pair in parameters)
                copy.parameters.Add(pair.Key, pair.Value.Copy());
            return copy;
        }

        /// <summary>
        /// XNA's indexer returns null for a name the effect does not declare, so a null check that
        /// would catch that case there never fires here.
        /// </summary>
        public EffectParameter this[string name]
        {
            get
            {
                EffectParameter parameter;
                if (!parameters.TryGetValue(name, out parameter))
                {
                    parameter = new EffectParameter(name);
                    parameters.Add(name, parameter);
                }
                return parameter;
            }
        }
    }

    public sealed class EffectPass
    {
        /// <summary>
        /// Sets nothing on the device; XNA's binds the pass's shaders and the effect's parameter
        /// values for the next draw.
        /// </summary>
        public void Apply()
        {
        }
    }

    public sealed class EffectPassCollection : ReadOnlyCollection<EffectPass>
    {
        internal EffectPassCollection()
            : base(new[] { new EffectPass() })
        {
        }
    }

    public sealed class EffectTechnique
    {
        private readonly EffectPassCollection passes = new EffectPassCollection();

        internal EffectTechnique(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        public EffectPassCollection Passes { get { return passes; } }
    }

    // Any name gives a technique of one pass; the same name gives the same one.
    public sealed class EffectTechniqueCollection
    {
        private readonly Dictionary<string, EffectTechnique> techniques = new Dictionary<string, EffectTechnique>();

        /// <summary>
        /// XNA's returns null for a technique name the effect does not have.
        /// </summary>
        public EffectTechnique this[string name]
        {
            get
            {
                EffectTechnique technique;
                if (!techniques.TryGetValue(name, out technique))
                {
                    technique = new EffectTechnique(name);
                    techniques.Add(name, technique);
                }
                return technique;
            }
        }
    }

    public class Effect : GraphicsResource
    {
        internal Effect(GraphicsDevice graphicsDevice)
            : base(graphicsDevice)
        {
            Parameters = new EffectParameterCollection();
            Techniques = new EffectTechniqueCollection();
            CurrentTechnique = Techniques["Default"];
        }

        // A clone has its own copies of the parameter values and the same current technique name.
        protected Effect(Effect cloneSource)
            : base(cloneSource.GraphicsDevice)
        {
            Parameters = cloneSource.Parameters.Copy();
            Techniques = new EffectTechniqueCollection();
            CurrentTechnique = Techniques[cloneSource.CurrentTechnique.Name];
        }

        public EffectParameterCollection Parameters { get; private set; }

        public EffectTechniqueCollection Techniques { get; private set; }

        public EffectTechnique CurrentTechnique { get; set; }

        public virtual Effect Clone()
        {
            return new Effect(this);
        }
    }

    public class BasicEffect : Effect
    {
        public BasicEffect(GraphicsDevice device)
            : base(device)
        {
            World = Matrix.Identity;
            View = Matrix.Identity;
            Projection = Matrix.Identity;
            DiffuseColor = new Vector3(1, 1, 1);
        }

        protected BasicEffect(BasicEffect cloneSource)
            : base(cloneSource)
        {
            World = cloneSource.World;
            View = cloneSource.View;
            Projection = cloneSource.Projection;
            LightingEnabled = cloneSource.LightingEnabled;
            TextureEnabled = cloneSource.TextureEnabled;
            VertexColorEnabled = cloneSource.VertexColorEnabled;
            Texture = cloneSource.Texture;
            AmbientLightColor = cloneSource.AmbientLightColor;
            DiffuseColor = cloneSource.DiffuseColor;
        }

        public Matrix World { get; set; }
        public Matrix View { get; set; }
        public Matrix Projection { get; set; }
        public bool LightingEnabled { get; set; }
        public bool TextureEnabled { get; set; }
        public bool VertexColorEnabled { get; set; }
        public Texture2D Texture { get; set; }
        public Vector3 AmbientLightColor { get; set; }
        public Vector3 DiffuseColor { get; set; }

        public override Effect Clone()
        {
            return new BasicEffect(this);
        }
    }

    public enum SpriteSortMode
    {
        Deferred,
        Immediate
    }

    public enum SpriteEffects
    {
        None
    }

    public class SpriteBatch : GraphicsResource
    {
        private bool begun;

        public SpriteBatch(GraphicsDevice graphicsDevice)
            : base(graphicsDevice)
        {
        }

        public void Begin(SpriteSortMode sortMode = SpriteSortMode.Deferred, BlendState blendState = null, SamplerState samplerState = null,
            DepthStencilState depthStencilState = null, RasterizerState rasterizerState = null)
        {
            if (begun)
                throw new InvalidOperationException("Begin cannot be called again until End has been called.");
            begun = true;
        }

        /// <summary>
        /// Only Begin is checked, so a null texture, font or text passes here, where XNA's
        /// SpriteBatch throws ArgumentNullException.
        /// </summary>
        public void Draw(Texture2D texture, Rectangle destinationRectangle, Color color)
        {
            CheckBegun();
        }

        public void Draw(Texture2D texture, Vector2 position, Color color)
        {
            CheckBegun();
        }

        public void DrawString(SpriteFont spriteFont, string text, Vector2 position, Color color)
        {
            CheckBegun();
        }

        public void DrawString(SpriteFont spriteFont, string text, Vector2 position, Color color, float rotation, Vector2 origin, float scale, SpriteEffects effects, float layerDepth)
        {
            CheckBegun();
        }

        public void End()
        {
            if (!begun)
                throw new InvalidOperationException("Begin must be called before End.");
            begun = false;
        }

        private void CheckBegun()
        {
            if (!begun)
                throw new InvalidOperationException("Begin must be called before drawing.");
        }
    }

    // Every glyph is GlyphWidth wide and every line LineSpacing tall.
    public class SpriteFont
    {
        internal const int GlyphWidth = 10;

        internal SpriteFont()
        {
            LineSpacing = 20;
        }

        public int LineSpacing { get; set; }

        /// <summary>
        /// Lines are split at '\n' and a trailing '\r' is dropped, so "ab\r\ncde" gives lines of 2
        /// and 3 characters: 3 × 10 = 30 wide and 2 × 20 = 40 tall. Unlike XNA, null text throws
        /// NullReferenceException from Split rather than ArgumentNullException, and characters the
        /// font lacks are measured like any other instead of throwing ArgumentException.
        /// </summary>
        public Vector2 MeasureString(string text)
        {
            string[] lines = text.Split('\n');
            int longest = 0;
            foreach (string line in lines)
                longest = Math.Max(longest, line.TrimEnd('\r').Length);
            return new Vector2(longest * GlyphWidth, lines.Length * LineSpacing);
        }
    }

    public sealed class ModelBone
    {
        internal ModelBone(int index, ModelBone parent, Matrix transform)
        {
            Index = index;
            Parent = parent;
            Transform = transform;
        }

        public int Index { get; private set; }
        public ModelBone Parent { get; private set; }
        public Matrix Transform { get; set; }
    }

    public sealed class ModelBoneCollection : ReadOnlyCollection<ModelBone>
    {
        internal ModelBoneCollection(IList<ModelBone> bones)
            : base(bones)
        {
        }
    }

    public sealed class ModelMeshPart
    {
        public Effect Effect { get; set; }
        public VertexBuffer VertexBuffer { get; internal set; }
        public IndexBuffer IndexBuffer { get; internal set; }
        public int NumVertices { get; internal set; }
        public int PrimitiveCount { get; internal set; }
        public int StartIndex { get; internal set; }
        public int VertexOffset { get; internal set; }
    }

    public sealed class ModelMeshPartCollection : ReadOnlyCollection<ModelMeshPart>
    {
        internal ModelMeshPartCollection(IList<ModelMeshPart> parts)
            : base(parts)
        {
        }
    }

    // The distinct effects of a mesh's parts, as they are now.
    public sealed class ModelEffectCollection : IEnumerable<Effect>
    {
        private readonly ModelMeshPartCollection parts;

        internal ModelEffectCollection(ModelMeshPartCollection parts)
        {
            this.parts = parts;
        }

        private List<Effect> Current()
        {
            List<Effect> effects = new List<Effect>();
            foreach (ModelMeshPart part in parts)
                if (part.Effect != null && !effects.Contains(part.Effect))
                    effects.Add(part.Effect);
            return effects;
        }

        public Effect this[int index] { get { return Current()[index]; } }

        public int Count { get { return Current().Count; } }

        public IEnumerator<Effect> GetEnumerator()
        {
            return Current().GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public sealed class ModelMesh
    {
        internal ModelMesh(string name, ModelBone parentBone, BoundingSphere boundingSphere, IList<ModelMeshPart> parts)
        {
            Name = name;
            ParentBone = parentBone;
            BoundingSphere = boundingSphere;
            MeshParts = new ModelMeshPartCollection(parts);
            Effects = new ModelEffectCollection(MeshParts);
        }

        public string Name { get; private set; }
        public ModelBone ParentBone { get; private set; }
        public BoundingSphere BoundingSphere { get; private set; }
        public ModelMeshPartCollection MeshParts { get; private set; }
        public ModelEffectCollection Effects { get; private set; }
        /// <summary>
        /// Draws nothing; XNA's draws each part's primitives with every pass of the part's effect.
        /// </summary>
        public void Draw()
        {
        }
    }

    public sealed class ModelMeshCollection : ReadOnlyCollection<ModelMesh>
    {
        internal ModelMeshCollection(IList<ModelMesh> meshes)
            : base(meshes)
        {
        }
    }

    public sealed class Model
    {
        internal Model(IList<ModelBone> bones, IList<ModelMesh> meshes)
        {
            Bones = new ModelBoneCollection(bones);
            Meshes = new ModelMeshCollection(meshes);
        }

        public ModelBoneCollection Bones { get; private set; }
        public ModelMeshCollection Meshes { get; private set; }
        // Bones come parent first, so each parent's absolute transform is ready before its children.
        public void CopyAbsoluteBoneTransformsTo(Matrix[] destinationBoneTransforms)
        {
            for (int i = 0; i < Bones.Count; i++)
            {
                ModelBone bone = Bones[i];
                destinationBoneTransforms[i] = bone.Parent == null
                    ? bone.Transform
                    : bone.Transform * destinationBoneTransforms[bone.Parent.Index];
            }
        }
    }
}
