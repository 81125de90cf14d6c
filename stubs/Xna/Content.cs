// Stands in for XNA 4.0's Microsoft.Xna.Framework.Content.ContentManager: art that can't be had is a blank
// placeholder. Load<T> gives a blank asset of type T (a Model is one flat 2000 x 2000 square at height 0);
// the same name gives the same instance until Unload.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;

namespace Microsoft.Xna.Framework.Content
{
    public class ContentManager : IDisposable
    {
        private const int TextureSize = 64;
        private const float GroundHalfSize = 1000.0f;

        private readonly Dictionary<string, object> loaded = new Dictionary<string, object>();

        public ContentManager(IServiceProvider serviceProvider)
            : this(serviceProvider, "")
        {
        }

        public ContentManager(IServiceProvider serviceProvider, string rootDirectory)
        {
            // A null serviceProvider or rootDirectory is accepted here, whereas XNA's constructor
            // throws ArgumentNullException for either.
            ServiceProvider = serviceProvider;
            RootDirectory = rootDirectory;
        }

        public IServiceProvider ServiceProvider { get; private set; }

        public string RootDirectory { get; set; }

        public virtual T Load<T>(string assetName)
        {
            if (assetName == null)
                throw new ArgumentNullException("assetName");

            object asset;
            if (!loaded.TryGetValue(assetName, out asset))
            {
                asset = CreatePlaceholder(typeof(T), assetName);
                loaded.Add(assetName, asset);
            }
            return (T)asset;
        }

        public virtual void Unload()
        {
            foreach (object asset in loaded.Values)
            {
                IDisposable disposable = asset as IDisposable;
                if (disposable != null)
                    disposable.Dispose();
            }
            loaded.Clear();
        }

        public void Dispose()
        {
            Unload();
        }

        private GraphicsDevice Device
        {
            get
            {
                // With no IGraphicsDeviceService this gives a null device, and the graphics
                // placeholders are built with it, whereas XNA throws when it loads a graphics
                // asset without that service.
                IGraphicsDeviceService service = ServiceProvider == null ? null
                    : ServiceProvider.GetService(typeof(IGraphicsDeviceService)) as IGraphicsDeviceService;
                return service == null ? null : service.GraphicsDevice;
            }
        }

        private object CreatePlaceholder(Type type, string assetName)
        {
            if (type == typeof(Texture2D))
                return new Texture2D(Device, TextureSize, TextureSize);
            if (type == typeof(TextureCube))
                return new TextureCube(Device);
            if (type == typeof(SpriteFont))
                return new SpriteFont();
            if (type == typeof(Effect))
                return new Effect(Device);
            if (type == typeof(Model))
                return CreateGroundModel();
            if (type == typeof(SoundEffect))
                return new SoundEffect();
            if (type == typeof(Song))
                return new Song();
            // Any other type throws NotSupportedException here, whereas XNA reads an asset of any
            // type that has a content reader and throws ContentLoadException only when the asset
            // can't be read.
            throw new NotSupportedException("No placeholder for content of type " + type.Name + ": " + assetName);
        }

        // One mesh of one part: two triangles, 16-bit indices, normals up. Each triangle is clockwise seen
        // from above, XNA's front face.
        private Model CreateGroundModel()
        {
            GraphicsDevice device = Device;
            float h = GroundHalfSize;
            Vector3 up = new Vector3(0, 1, 0);
            VertexPositionNormalTexture[] vertices =
            {
                new VertexPositionNormalTexture(new Vector3(-h, 0, -h), up, new Vector2(0, 0)),
                new VertexPositionNormalTexture(new Vector3(h, 0, -h), up, new Vector2(1, 0)),
                new VertexPositionNormalTexture(new Vector3(h, 0, h), up, new Vector2(1, 1)),
                new VertexPositionNormalTexture(new Vector3(-h, 0, h), up, new Vector2(0, 1))
            };
            short[] indices = { 1, 3, 0, 2, 3, 1 };

            VertexBuffer vertexBuffer = new VertexBuffer(device, typeof(VertexPositionNormalTexture), vertices.Length, BufferUsage.WriteOnly);
            vertexBuffer.SetData(vertices, 0, vertices.Length);
            IndexBuffer indexBuffer = new IndexBuffer(device, IndexElementSize.SixteenBits, indices.Length, BufferUsage.WriteOnly);
            indexBuffer.SetData(indices);

            ModelMeshPart part = new ModelMeshPart();
            part.VertexBuffer = vertexBuffer;
            part.IndexBuffer = indexBuffer;
            part.NumVertices = vertices.Length;
            part.PrimitiveCount = 2;
            part.Effect = new BasicEffect(device);

            ModelBone root = new ModelBone(0, null, Matrix.Identity);
            ModelMesh mesh = new ModelMesh("Ground", root, new BoundingSphere(Vector3.Zero, h * (float)Math.Sqrt(2)), new[] { part });
            return new Model(new[] { root }, new[] { mesh });
        }
    }
}
